/*
 * Offers regeneration effects during synthesis only for base cards of strength 4 or more that
 * carry no regeneration peer. Their amounts run from 1 to (Strength - 1) / 3, and each is priced
 * by GetValue with the player or threat multiplier, chosen by the effect owner.
 * CreateAdditionalAtSpecificLocation separately builds a one-point, location-bound regeneration at
 * half the usual price.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects;

internal class UnitHealsAdditionalDamagePerTurnEffectFactory : IEffectFactory
{
    [ConsoleVar("Units_RegenerationValueMultiplier_Player", 4.6f, "The value of the Regeneration effect on a player unit is X multiplied by this value.")]
    private class PlayerValueMultiplierConsoleVar : ConsoleVariableFloat { }
    private readonly PlayerValueMultiplierConsoleVar PlayerValueMultiplier;

    [ConsoleVar("Units_RegenerationValueMultiplier_Threat", -0.3f, "The value of the Regeneration effect on a threat unit is X multiplied by this value.")]
    private class ThreatValueMultiplierConsoleVar : ConsoleVariableFloat { }
    private readonly ThreatValueMultiplierConsoleVar ThreatValueMultiplier;

    private readonly IUnitService UnitService;

    public UnitHealsAdditionalDamagePerTurnEffectFactory(IUnitService unitService, IConsoleVariables consoleVariables)
    {
        UnitService = unitService;
        PlayerValueMultiplier = consoleVariables.GetVar<PlayerValueMultiplierConsoleVar>();
        ThreatValueMultiplier = consoleVariables.GetVar<ThreatValueMultiplierConsoleVar>();
    }

    public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
    {
        // Below strength 4 the upper bound (Strength - 1) / 3 would be 0, which is under the
        // minimum amount of 1.
        if (effectContext.BaseCard.Strength < 4)
        {
            return new List<IEffect>();
        }
        if (effectContext.PeerEffects.Any(e => e is UnitHealsAdditionalDamagePerTurnEffect))
        {
            return new List<IEffect>();
        }
        var isPlayerCard = effectContext.EffectOwner == CardOwner.Player;
        return EffectFactoryHelper.GetEffects(
            a => GetValue(a, isPlayerCard),
            minValue,
            maxValue,
            a => new UnitHealsAdditionalDamagePerTurnEffect(a, GetValue(a, isPlayerCard)),
            1,
            (effectContext.BaseCard.Strength - 1) / 3
        ).ToList();
    }

    public UnitHealsAdditionalDamagePerTurnEffect CreateAdditionalAtSpecificLocation(int specificLocationID, bool isPlayerCard)
    {
        // Always amount 1, valued at half of GetValue(1); for a player card that is
        // CalculateValue(4.6) * 0.5 with the defaults.
        return new UnitHealsAdditionalDamagePerTurnEffect(1, GetValue(1, isPlayerCard) * 0.5, specificLocationID);
    }

    private double GetValue(int amount, bool isPlayerCard)
    {
        var multiplier = isPlayerCard ? PlayerValueMultiplier.Value : ThreatValueMultiplier.Value;
        // The amount is not made absolute here because the callers only pass amounts of 1 or more.
        // With the defaults, amount 2 gives CalculateValue(9.2) for a player card and
        // -CalculateValue(0.6) for a threat card.
        var value = UnitService.CalculateValue(amount * System.Math.Abs(multiplier));
        return value * System.Math.Sign(multiplier);
    }
}
