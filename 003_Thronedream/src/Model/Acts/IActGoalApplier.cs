/*
 * Describes how a goal identifier becomes a goal core and how that core is applied to the game
 * state, with an async path for enriched games and a synchronous one for unenriched games. The
 * generic interface lets an applier work with its concrete core type. It supplies the untyped
 * members through default implementations that cast to T, so passing a core of another type throws
 * InvalidCastException. ActGoalCoreType defaults to typeof(T) and is the key ActService uses to
 * route a core back to its applier.
 */
using Telmetra.Thronedream.Core.ActGoals;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Model.Acts
{
	interface IActGoalApplier
	{
		/// <summary>
		/// Identifiers matched against the goal console variable values and used for random goal
		/// picks.
		/// </summary>
		IReadOnlyList<string> ActGoalIdentifiers { get; }

		Type ActGoalCoreType { get; }

		IActGoalCore SynthesizeCoreUntyped(GameState state, string actGoalIdentifier);
		Task<GameState> ApplyGoalAsync(GameState state, IActGoalCore actGoalCore, bool withWinConstraint);
		GameState ApplyGoalUnenriched(GameState state, IActGoalCore actGoalCore, bool withWinConstraint);
	}

	interface IActGoalApplier<T> : IActGoalApplier
		where T : IActGoalCore
	{
		Type IActGoalApplier.ActGoalCoreType => typeof(T);

		new T SynthesizeCore(GameState state, string actGoalIdentifier);
		IActGoalCore IActGoalApplier.SynthesizeCoreUntyped(GameState state, string actGoalIdentifier) => SynthesizeCore(state, actGoalIdentifier);

		new Task<GameState> ApplyGoalAsync(GameState state, T actGoalCore, bool withWinConstraint);
		Task<GameState> IActGoalApplier.ApplyGoalAsync(GameState state, IActGoalCore actGoalCore, bool withWinConstraint) => ApplyGoalAsync(state, (T)actGoalCore, withWinConstraint);

		new GameState ApplyGoalUnenriched(GameState state, T actGoalCore, bool withWinConstraint);
		GameState IActGoalApplier.ApplyGoalUnenriched(GameState state, IActGoalCore actGoalCore, bool withWinConstraint) => ApplyGoalUnenriched(state, (T)actGoalCore, withWinConstraint);
	}
}
