/*
 * Defines the string console variable that picks the act 2 goal for unenriched games, defaulting
 * to RANDOM. Its description lists the identifiers of every injected goal applier.
 */
using Telmetra.Thronedream.Utility.ConsoleVariables;

using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Thronedream.Model.Acts
{
	class Act2GoalConsoleVar : ConsoleVariableString
	{
		public Act2GoalConsoleVar(
			IEnumerable<IActGoalApplier> ActGoalAppliers) :
		base("Act_NonAI_Goal2", "RANDOM")
		{
			Description = "Determines the ACT 2 goal when running an unenriched game. RANDOM (or non-valid setting) = goal chosen randomly. Valid settings: " + string.Join(", ", ActGoalAppliers.SelectMany(a => a.ActGoalIdentifiers)) + ".";
		}
	}
}
