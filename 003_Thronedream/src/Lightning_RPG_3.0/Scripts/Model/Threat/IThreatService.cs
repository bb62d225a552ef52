/*
 * Threat rules over GameState. They cover threat value changes at the start of a turn and at the
 * end of an act, and the current threat value range. They also cover where a played threat card's
 * units start, checking and casting threat cards, and the threat's movement phase. Calls that draw
 * randomness take an ImmutableRandom and return one alongside their result.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Threat
{
    interface IThreatService
    {
        GameState StartOfTurnThreatValueIncrease(GameState state);
        GameState EndOfActThreatValueChange(GameState state);
        (double min, double max) GetThreatValueRange(GameState state);
        (BoardPos[] initialUnitPositions, ImmutableRandom random) CalculateInitialPositionsOfThreatCardWhenPlayed(GameState state, Card card, ImmutableRandom random);
        bool CanPlayThreatCard(GameState state, ThreatCard threatCard);
        (GameState state, ThreatCard threatCard) StartCastingThreatCard(GameState state, ThreatCard threatCard);
        GameState FinishCastingThreatCard(GameState state);
        (bool complete, GameState state) StartOrContinueThreatMovementPhase(GameState state);
    }
}
