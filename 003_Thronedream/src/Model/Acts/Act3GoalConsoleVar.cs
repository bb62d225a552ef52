/*
 * Defines the string console variable that picks the act 3 goal for unenriched games, defaulting
 * to RANDOM. GenerateActDetailsTaskHandler reads its value and strips the optional win-constraint
 * suffixes described here before matching it to a goal applier.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Thronedream.Utility.GameTasks;

using System.Collections.Frozen;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net.Http;

namespace Telmetra.Thronedream.Model.Acts
{
	class Act3GoalConsoleVar : ConsoleVariableString
	{
		public Act3GoalConsoleVar(
			IEnumerable<IActGoalApplier> ActGoalAppliers) :
		base("Act_NonAI_Goal3", "RANDOM")
		{
			// The identifier list is flattened from the appliers once, at construction, in their
			// enumeration order, and the suffix rules are appended after it.
			Description = "Determines the ACT 3 goal when running an unenriched game. RANDOM (or non-valid setting) = goal chosen randomly. Valid settings: " + string.Join(", ", ActGoalAppliers.SelectMany(a => a.ActGoalIdentifiers)) + ". Add ':WINCONSTRAINT' to use the ACT 3 goal variant where the player cannot sacrifice their domain to achieve the goal. ':NOWINCONSTRAINT' forces not having the constraint, not adding either will randomly pick between variants.";
		}
	}
}
