/*
 * A flat combat damage modifier: the unit holding it deals Amount more damage in combat, or less
 * if Amount is negative. GetDamageModifier applies only to the effect's own card.
 * EffectsPlayerSide follows that card's owner. Only a positive amount marks the effect as
 * aggressively themed.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Units.Effects;

internal class UnitDealsModifiedDamageEffect : EffectBase, IPerUnitCombatDamageModifyingEffect, IAggressivelyThemedEffect
{
    public readonly int Amount;

    public UnitDealsModifiedDamageEffect(double value, int amount) : base(value)
    {
        Amount = amount;
    }

    public override string GetDescription(EffectContext context)
    {
        // The custom format prints a sign for non-zero values: 3 becomes "+3 Damage in Combat", -2
        // becomes "-2 Damage in Combat" and 0 becomes "0 Damage in Combat".
        return $"{Amount:+#;-#;0} Damage in Combat";
    }

    public override IEffectCore ToEffectCore(EffectContext context)
    {
        return new UnitDealsModifiedDamageEffectCore(Amount);
    }

    bool IPerUnitCombatDamageModifyingEffect.EffectsPlayerSide(GameState state, Card card, IServiceProvider serviceProvider)
    {
        return card.IsOwnedByPlayer;
    }

    int IPerUnitCombatDamageModifyingEffect.GetDamageModifier(GameState state, Card card, Card unit, IServiceProvider serviceProvider)
    {
        if (card.ID != unit.ID)
        {
            return 0;
        }
        return Amount;
    }

    bool IAggressivelyThemedEffect.IsAggressivelyThemed()
    {
        // A zero or negative amount does not count as aggressive.
        return Amount > 0;
    }
}
