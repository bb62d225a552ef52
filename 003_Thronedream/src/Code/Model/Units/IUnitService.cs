/*
 * Unit rules over GameState. It converts between strength and value, finds a card's effective
 * strength, damages one or several units, heals a unit, and steps through the player-moved phase.
 * Calls that change a unit return the new state together with the updated unit, and the phase call
 * also reports whether the phase is done.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using System.Collections.Generic;

namespace Telmetra.Thronedream.Model.Units
{
    interface IUnitService
    {
        double CalculateValue(double strength);
        double CalculateStrength(double value);
        int CalculateEffectiveStrength(Card card);
        (GameState state, Card unit) DamageUnit(GameState state, Card unit, int damage, Card sourceCard);
        GameState DamageUnits(GameState state, IReadOnlyList<Card> units, IReadOnlyList<int> damages, Card sourceCard);
        (GameState state, Card unit) HealUnit(GameState state, Card card, int damage);
        (bool done, GameState state) StartOrContinuePlayerMovedPhase(GameState state);
    }
}
