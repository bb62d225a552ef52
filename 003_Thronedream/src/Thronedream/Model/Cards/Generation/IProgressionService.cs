namespace Telmetra.Thronedream.Model.Cards.Generation;

/// <summary>Service that manages game-level state progression and uses the current to state to inform that progression.</summary>
internal interface IProgressionService
{
    /// <summary>Returns the theoretical min-max range of values for playable planning cards.</summary>
    (double lower, double upper) GetCardValueRange(GameState state);
    
    /// <summary>Determines and sets whether the game is in the mid game.</summary>
    GameState CalculateSetIsInMidGame(GameState state);
}
