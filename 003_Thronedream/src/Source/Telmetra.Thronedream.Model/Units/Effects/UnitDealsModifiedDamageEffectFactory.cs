/*
 * Proposes "unit deals modified damage" candidates during effect synthesis, with each factory
 * instance fixed to bonuses or penalties by the positiveAmount flag. CreateEffects returns nothing
 * when a peer effect already modifies damage, or, for bonuses, when a peer is anti-aggressively
 * themed. Otherwise it derives an integer amount range from the base card's strength and from
 * whether the effect sits on a planning unit. It then passes that range, minValue, maxValue, a
 * value function and an effect builder to EffectFactoryHelper.GetEffects. GetValue chooses one of
 * four console multipliers by ownership and the sign of the amount, prices the magnitudes through
 * UnitService.CalculateValue, and then restores the multiplier's sign.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects;

internal class UnitDealsModifiedDamageEffectFactory : IEffectFactory
{
    /// <summary>
    /// The four multiplier defaults have opposite signs per side: on player units a bonus is
    /// positive (0.6) and a penalty negative (-0.8), while on threat units a bonus is negative
    /// (-0.85) and a penalty positive (0.5).
    /// </summary>
    [ConsoleVar("UnitDealsModifiedDamage_Positive_OnPlayerUnit_ValueMultiplier", 0.6f, "Multiplier for the value/cost of the Unit Deals Modified Additional Damage effect (per X) on player units.")]
    private class Positive_PlayerUnit_ValueMultiplierConsoleVar : ConsoleVariableFloat { }
    private readonly Positive_PlayerUnit_ValueMultiplierConsoleVar Positive_PlayerUnit_ValueMultiplier;

    [ConsoleVar("UnitDealsModifiedDamage_Negative_OnPlayerUnit_ValueMultiplier", -0.8f, "Multiplier for the value/cost of the Unit Deals Modified Less Damage effect (per X) on player units.")]
    private class Negative_PlayerUnit_ValueMultiplierConsoleVar : ConsoleVariableFloat { }
    private readonly Negative_PlayerUnit_ValueMultiplierConsoleVar Negative_PlayerUnit_ValueMultiplier;

    [ConsoleVar("UnitDealsModifiedDamage_Positive_OnThreatUnit_ValueMultiplier", -0.85f, "Multiplier for the value/cost of the Unit Deals Modified Additional Damage effect (per X) on threat units.")]
    private class Positive_ThreatUnit_ValueMultiplierConsoleVar : ConsoleVariableFloat { }
    private readonly Positive_ThreatUnit_ValueMultiplierConsoleVar Positive_ThreatUnit_ValueMultiplier;

    [ConsoleVar("UnitDealsModifiedDamage_Negative_OnThreatUnit_ValueMultiplier", 0.5f, "Multiplier for the value/cost of the Unit Deals Modified Less Damage effect (per X) on threat units.")]
    private class Negative_ThreatUnit_ValueMultiplierConsoleVar : ConsoleVariableFloat { }
    private readonly Negative_ThreatUnit_ValueMultiplierConsoleVar Negative_ThreatUnit_ValueMultiplier;

    private readonly IUnitService UnitService;
    /// <summary>
    /// True means this factory generates damage bonuses, and only then do anti-aggressively themed
    /// peers block it; false means it generates penalties with negative amounts.
    /// </summary>
    private readonly bool PositiveAmount;

    public UnitDealsModifiedDamageEffectFactory(IUnitService unitService, IConsoleVariables consoleVariables, bool positiveAmount)
    {
        UnitService = unitService;
        PositiveAmount = positiveAmount;
        Positive_PlayerUnit_ValueMultiplier = consoleVariables.GetVar<Positive_PlayerUnit_ValueMultiplierConsoleVar>();
        Negative_PlayerUnit_ValueMultiplier = consoleVariables.GetVar<Negative_PlayerUnit_ValueMultiplierConsoleVar>();
        Positive_ThreatUnit_ValueMultiplier = consoleVariables.GetVar<Positive_ThreatUnit_ValueMultiplierConsoleVar>();
        Negative_ThreatUnit_ValueMultiplier = consoleVariables.GetVar<Negative_ThreatUnit_ValueMultiplierConsoleVar>();
    }

    public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
    {
        if (effectContext.PeerEffects.Any(e => e is UnitDealsModifiedDamageEffect
                                               || (PositiveAmount && IAntiAggressivelyThemedEffect.IsAntiAggressivelyThemed(e))))
        {
            return new List<IEffect>();
        }
        // Only the Planning_Unit location counts as player-owned; every other location is priced
        // and ranged as a threat unit.
        var isPlayerOwned = effectContext.Location == EffectLocation.Planning_Unit;
        var halfStrength = (effectContext.BaseCard.Strength / 2);
        var threeStrength = (effectContext.BaseCard.Strength / 3);
        // Integer division truncates; with Strength 7, half is 3 and a third is 2, giving ranges
        // of 3..7 for a player bonus, 1..7 for a threat bonus, -7..-2 for a player penalty and
        // -3..-1 for a threat penalty.
        var minAmount = PositiveAmount ? (isPlayerOwned ? halfStrength : 1) : (isPlayerOwned ? -effectContext.BaseCard.Strength : -halfStrength);
        var maxAmount = PositiveAmount ? effectContext.BaseCard.Strength : (isPlayerOwned ? -threeStrength : -1);
        // Low strengths can invert a range: a threat penalty at Strength 1 gives 0..-1 and a
        // threat bonus at Strength 0 gives 1..0, and both return no effects.
        if (minAmount > maxAmount)
        {
            return new List<IEffect>();
        }
        return EffectFactoryHelper.GetEffects(
            dV => GetValue(dV, isPlayerOwned),
            minValue,
            maxValue,
            a =>
            {
                return new UnitDealsModifiedDamageEffect(GetValue(a, isPlayerOwned), a);
            },
            minAmount,
            maxAmount
        ).ToList();
    }

    private double GetValue(int amount, bool isPlayerOwned)
    {
        // An amount of 0, possible for a player bonus at Strength 1 (range 0..1), falls into the
        // negative-multiplier branch; its magnitude still makes the input zero.
        var multiplier = isPlayerOwned
            ? (amount > 0 ? Positive_PlayerUnit_ValueMultiplier.Value : Negative_PlayerUnit_ValueMultiplier.Value)
            : (amount > 0 ? Positive_ThreatUnit_ValueMultiplier.Value : Negative_ThreatUnit_ValueMultiplier.Value);
        // CalculateValue always receives a non-negative input, and the sign is applied afterwards;
        // for example a threat bonus of 2 gives -CalculateValue(2 * 0.85 = 1.7), and a player
        // penalty of -2 gives -CalculateValue(1.6).
        var value = UnitService.CalculateValue(System.Math.Abs(amount) * System.Math.Abs(multiplier));
        return value * System.Math.Sign(multiplier);
    }
}
