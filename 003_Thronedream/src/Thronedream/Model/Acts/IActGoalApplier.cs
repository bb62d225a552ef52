using Telmetra.Thronedream.Core.ActGoals;

namespace Telmetra.Thronedream.Model.Acts;

/// <summary>Defines an implementation for applying act goals from the actGoalCore to the GameState.</summary>
internal interface IActGoalApplier
{
    /// <summary>The act goal identifiers handled by this applier.</summary>
    IReadOnlyList<string> ActGoalIdentifiers { get; }
    
    /// <summary>The specific non-abstract type of core carried by this applier.</summary>
    Type ActGoalCoreType { get; }
    
    /// <summary>
    /// Returns the core as IActGoalCore; its concrete type is given by ActGoalCoreType.
    /// </summary>
    IActGoalCore SynthesizeCoreUntyped(GameState state, string actGoalIdentifier);
    /// <summary>
    /// ApplyGoalAsync is awaited, while ApplyGoalUnenriched returns its state synchronously.
    /// </summary>
    Task<GameState> ApplyGoalAsync(GameState state, IActGoalCore actGoalCore, bool withWinConstraint);
    GameState ApplyGoalUnenriched(GameState state, IActGoalCore actGoalCore, bool withWinConstraint);
}
