/*
 * Character operations in which each changing call returns a new GameState rather than altering
 * the one passed in.
 */
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Characters;

internal interface ICharacterService
{
    /// <summary>Starts or continues in-progress threat capture card resolution.</summary>
    (bool, GameState) StartOrContinueThreatCapturePhase(GameState state);
    
    /// <summary>
    /// Takes the same card and amount as ModifyLoyalty, so a loyalty change can be tested before it
    /// is applied.
    /// </summary>
    bool CanModifyLoyalty(GameState state, Card card, int amount);
    (GameState, Card) ModifyLoyalty(GameState state, Card target, int amount);
}
