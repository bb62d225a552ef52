/*
 * Computes combat damage modifiers from every in-play card effect implementing
 * IPerUnitCombatDamageModifyingEffect, whichever side owns the card.
 * CalculateCombatDamageModifiers sums each effect's per-unit modifiers into totals for each unit's
 * side and collects the contributing effects. GetCombatDamageModifier totals the modifiers for a
 * single unit.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
#nullable disable
namespace Telmetra.Thronedream.Model.Units;

internal class ModifiedCombatDamageCalculator(IServiceProvider serviceProvider, IEffectService effectService) : IModifiedCombatDamageCalculator
{
    private readonly IServiceProvider ServiceProvider = serviceProvider;
    private readonly IEffectService EffectService = effectService;

    /// <summary>
    /// Each effect is asked about every unit. A nonzero modifier adds to the player or enemy total
    /// by the unit's owner, and the source is listed once per effect entry, on its first nonzero
    /// unit. Example: +1 for two player units and -2 for one enemy gives player +2, enemy -2, and
    /// one listed effect.
    /// </summary>
    public (ImmutableArray<CombatCardEffect> Effects, int EnemyUnitDamageBonus, int PlayerUnitDamageBonus)
        CalculateCombatDamageModifiers(GameState state, IReadOnlyList<Card> unitsInvolvedInCombat)
    {
        var effects = new List<CombatCardEffect>();
        int enemyUnitsBonusDamage = 0;
        int playerUnitsBonusDamage = 0;

        var perUnitCombatDamageModifyingEffects = EffectService.GetCardEffectsInPlay<IPerUnitCombatDamageModifyingEffect>(state, false, Zones.CardOwnershipQuery.Both);

        for (int i = 0; i < perUnitCombatDamageModifyingEffects.Length; i++)
        {
            var perUnitCombatDamageModifyingEffect = perUnitCombatDamageModifyingEffects[i];
            var card = perUnitCombatDamageModifyingEffect.Card;
            var effect = perUnitCombatDamageModifyingEffect.Effect;

            bool shouldAddCardToCombatEffects = false;

            for (int j = 0; j < unitsInvolvedInCombat.Count; j++)
            {
                var unit = unitsInvolvedInCombat[j];
                int dmg = effect.GetDamageModifier(state, card, unit, ServiceProvider);
                if (dmg != default(int))
                {
                    if (!shouldAddCardToCombatEffects)
                    {
                        shouldAddCardToCombatEffects = true;
                        effects.Add(new CombatCardEffect(state, card, effect, effect.EffectsPlayerSide(state, card, ServiceProvider), ServiceProvider));
                    }

                    if (unit.IsOwnedByPlayer)
                        playerUnitsBonusDamage += dmg;
                    else
                        enemyUnitsBonusDamage += dmg;
                }
            }
        }

        return (ImmutableArray.ToImmutableArray(effects), enemyUnitsBonusDamage, playerUnitsBonusDamage);
    }

    /// <summary>
    /// Returns int.MinValue instead of 0 when the sum is zero but an AlwaysShown effect belongs to
    /// the unit's own card (compared with ==), so that case differs from having no modifier.
    /// </summary>
    public int GetCombatDamageModifier(GameState state, Card unit)
    {
        bool visible = false;
        int dmg = 0;

        var ctxs = EffectService.GetCardEffectsInPlay<IPerUnitCombatDamageModifyingEffect>(state, false, Zones.CardOwnershipQuery.Both);

        for (int i = 0; i < ctxs.Length; i++)
        {
            var (card, effect) = ctxs[i];
            if (card == unit && effect.AlwaysShown)
                visible = true;
            dmg += effect.GetDamageModifier(state, card, unit, ServiceProvider);
        }

        if (dmg == 0 && visible)
            return int.MinValue;

        return dmg;
    }
}
