/*
 * Produces the goal and reward card for the current act as a task stored on the GameState, then
 * folds the result in through ActService. StartTask snapshots a minified state and launches the
 * task. RestartTask relaunches from that same snapshot with the live session ID. ExecuteTaskAsync
 * awaits the result, applies it and clears both the snapshot and the task. Enriched games ask the
 * enrichment client, while unenriched games build the details synchronously from the per-act
 * console variables and the state's random source.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Thronedream.Utility.GameTasks;

using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Model.Acts
{
	class GenerateActDetailsTaskHandler : IGenerateActDetailsTaskHandler
	{
		private readonly IContextService ContextService;

		private readonly IEnrichmentClient EnrichmentClient;

		private readonly IActService ActService;

		private readonly IConsoleVariables ConsoleVariables;

		/// <summary>
		/// Scanned in order, and the first applier that lists an identifier is chosen.
		/// </summary>
		private readonly ImmutableArray<IActGoalApplier> ActGoalAppliers;

		public GenerateActDetailsTaskHandler(
			IContextService contextService,
			IEnrichmentClient enrichmentClient,
			IActService actService,
			IConsoleVariables consoleVariables,
			IEnumerable<IActGoalApplier> actGoalAppliers)
		{
			ContextService = contextService ?? throw new ArgumentNullException(nameof(contextService));

			EnrichmentClient = enrichmentClient ?? throw new ArgumentNullException(nameof(enrichmentClient));

			ActService = actService ?? throw new ArgumentNullException(nameof(actService));

			ConsoleVariables = consoleVariables ?? throw new ArgumentNullException(nameof(consoleVariables));

			ActGoalAppliers = actGoalAppliers.ToImmutableArray();
		}

		public GameState StartTask(
			GameState state)
		{
			var minifiedState = state.MinifyForEnrichmentTasks();
			var generateActDetailsTask = GetGenerateActDetailsTask(minifiedState, true);
			return state.WithGenerateActDetailsTaskState(minifiedState).WithGenerateActDetailsTask(generateActDetailsTask);
		}

		public GameState RestartTask(
			GameState state,
			bool allowCachedResponse)
		{
			var minifiedState = state.GenerateActDetailsTaskState;
			// Reusing the snapshot means a retry sends the same game state, with only the session
			// ID refreshed.
			minifiedState = minifiedState.WithSessionID(state.SessionID);
			var generateActDetailsTask = GetGenerateActDetailsTask(minifiedState, allowCachedResponse);
			return state.WithGenerateActDetailsTask(generateActDetailsTask);
		}

		public async Task<GameState> ExecuteTaskAsync(
			GameState state)
		{
			var actDetails = await state.GenerateActDetailsTask;
			state = await ActService.IncorporateActDetailsAsync(state, actDetails);
			// Both are cleared once the details are applied, so no finished task stays on the
			// state.
			return state.WithGenerateActDetailsTaskState(null).WithGenerateActDetailsTask(null);
		}

		private Task<ActDetails> GetGenerateActDetailsTask(GameState state, bool allowCachedResponse)
		{
			if (state.IsEnriched)
			{
				var gameStateCore = ContextService.GetGameStateCore(state);
				return EnrichmentClient.GenerateActDetailsAsync(state.GetSessionTurn(), gameStateCore, allowCachedResponse);
			}

			var random = state.Random;
			string goalIdentifier;
			// Act numbers outside 1 to 3 are rejected.
			switch (state.Act.NumAct)
			{
				case 1:
					goalIdentifier = ConsoleVariables.GetVar<Act1GoalConsoleVar>().Value;
					break;
				case 2:
					goalIdentifier = ConsoleVariables.GetVar<Act2GoalConsoleVar>().Value;
					break;
				case 3:
					goalIdentifier = ConsoleVariables.GetVar<Act3GoalConsoleVar>().Value;
					break;
				default:
					throw new InvalidOperationException($"Invalid Act number: {state.Act.NumAct}");
			}
			bool withWinConstraint = false;
			// Win-constraint suffixes are parsed only for act 3; for acts 1 and 2 the identifier
			// is matched exactly as written.
			if (state.Act.NumAct == 3)
			{
				if (goalIdentifier.EndsWith(":WINCONSTRAINT"))
				{
					// Example: "X:WINCONSTRAINT" becomes "X" with the constraint on.
					goalIdentifier = goalIdentifier[..^":WINCONSTRAINT".Length];
					withWinConstraint = true;
				}
				else if (goalIdentifier.EndsWith(":NOWINCONSTRAINT"))
				{
					goalIdentifier = goalIdentifier[..^":NOWINCONSTRAINT".Length];
					withWinConstraint = false;
				}
				else
				{
					// With no suffix, the variant is drawn from the state's random generator.
					withWinConstraint = random.Next(2, out random) == 0;
				}
			}

			var goalConsoleVar = ActGoalAppliers.FirstOrDefault(a => a.ActGoalIdentifiers.Contains(goalIdentifier));
			// RANDOM, or any value that no applier lists, falls through to a random pick across
			// the identifiers of all appliers; the picked identifier then selects its applier.
			if (goalConsoleVar == null)
			{
				var goalIdentifiers = ActGoalAppliers.SelectMany(a => a.ActGoalIdentifiers).ToList();
				goalIdentifier = goalIdentifiers[random.Next(goalIdentifiers.Count, out random)];
				goalConsoleVar = ActGoalAppliers.FirstOrDefault(a => a.ActGoalIdentifiers.Contains(goalIdentifier));
			}
			EnrichedCardDetails rewardCard = null;
			// The final act gets no reward card; earlier acts get a placeholder named Reward.
			if (!ActService.IsFinalAct(state.Act))
			{
				rewardCard = new EnrichedCardDetails("Reward", "", null, []);
			}
			// The runtime type of the synthesized core later selects the applier in
			// ActService.IncorporateActDetailsAsync.
			return Task.FromResult(new ActDetails(goalConsoleVar.SynthesizeCoreUntyped(state, goalIdentifier), withWinConstraint, rewardCard));
		}
	}
}
