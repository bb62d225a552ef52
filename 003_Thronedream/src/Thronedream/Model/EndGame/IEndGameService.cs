using Telmetra.Thronedream.Model.Events;

namespace Telmetra.Thronedream.Model.EndGame;

/// <summary>
/// Each check returns a flag together with a state, and callers continue from the returned state.
/// </summary>
public interface IEndGameService
{
    /// <summary>Checks the player's win/lose vs. the threat progress after the threat phase.</summary>
    (bool, GameState) PostThreatPhaseCheck(GameState state);

    /// <summary>Checks the player's win/lose vs. the threat progress after any change from an effect.</summary>
    (bool, GameState) PostActionOrAbilityCheck(GameState state);

    /// <summary>Checks the player's lose vs. the threat end-of-turn progress.</summary>
    (bool, GameState) EndOfTurnCheck(GameState state);

    Task<Event> GetGenerateEndGameEventTask(GameState state, bool allowCachedResponse);
}
