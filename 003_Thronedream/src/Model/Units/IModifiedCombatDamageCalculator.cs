/*
 * Works out combat damage modifiers: the card effects and a damage bonus for each side across the
 * units in a combat, or the modifier for a single unit.
 */
using Telmetra.Thronedream.Model.Cards;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Units
{
    interface IModifiedCombatDamageCalculator
    {
        (ImmutableArray<CombatCardEffect> Effects, int EnemyUnitDamageBonus, int PlayerUnitDamageBonus)
            CalculateCombatDamageModifiers(GameState state, IReadOnlyList<Card> unitsInvolvedInCombat);
        int GetCombatDamageModifier(GameState state, Card unit);
    }
}
