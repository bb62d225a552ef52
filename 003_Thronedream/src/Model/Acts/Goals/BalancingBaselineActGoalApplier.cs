/*
 * Offers a BASELINE goal identifier that stands for a randomly chosen take-action goal.
 * Synthesizing picks one of TakeActionActGoalApplier's identifiers and delegates to it, so the
 * resulting core belongs to that applier. ActService picks appliers by core type, so the core is
 * applied through the take-action applier, which is why this class's own apply methods throw.
 */
using Telmetra.Thronedream.Core.ActGoals;

using System;
using System.Collections.Immutable;
using System.Threading.Tasks;

using static Telmetra.Thronedream.Model.Acts.Goals.TakeActionActGoalApplier;

namespace Telmetra.Thronedream.Model.Acts.Goals
{
	class BalancingBaselineActGoalApplier : IActGoalApplier
	{
		public System.Collections.Generic.IReadOnlyList<string> ActGoalIdentifiers => ["BASELINE"];

		public Type ActGoalCoreType => typeof(BalancingBaselineActGoalApplier);

		public BalancingBaselineActGoalApplier(
			TakeActionActGoalApplier takeActionActGoalApplier)
		{
			TakeActionActGoalApplier = takeActionActGoalApplier ?? throw new ArgumentNullException(nameof(takeActionActGoalApplier));
		}

		public IActGoalCore SynthesizeCoreUntyped(GameState state, string actGoalIdentifier)
		{
			// The advanced generator is discarded, so the pick depends only on the state's current
			// random value.
			var randomActIndex = state.Random.Next(TakeActionActGoalApplier.ActGoalIdentifiers.Count, out Telmetra.Utility.ImmutableRandom _);
			string randomActGoalIdentifier = TakeActionActGoalApplier.ActGoalIdentifiers[randomActIndex];
			return TakeActionActGoalApplier.SynthesizeCore(state, randomActGoalIdentifier);
		}

		public Task<GameState> ApplyGoalAsync(GameState state, IActGoalCore actGoalCore, bool withWinConstraint)
		{
			throw new NotSupportedException("The balancing baseline goal is applied through the goal it synthesizes.");
		}

		public GameState ApplyGoalUnenriched(GameState state, IActGoalCore actGoalCore, bool withWinConstraint)
		{
			throw new NotSupportedException("The balancing baseline goal is applied through the goal it synthesizes.");
		}

		private readonly TakeActionActGoalApplier TakeActionActGoalApplier;
	}
}
