namespace Telmetra.Thronedream.Model.EndTurn;

/// <summary>
/// Runs end-of-turn processing and returns the resulting state.
/// </summary>
internal interface IEndTurnService
{
    /// <summary>Starts the end of turn process.</summary>
    GameState EndTurn(GameState state);
}
