/*
 * Builds candidate "heal resident unit damage" abilities for card synthesis, pricing each one with
 * a multiplier chosen by the base card's type. CreateEffects first looks at the peer effects
 * already on the card. It returns nothing if a conflicting character ability is present, or if a
 * copy of this effect already exists and the location is not Planning_Character_Loyalty. Otherwise
 * EffectFactoryHelper.GetEffects receives a value function and a constructor for amounts 1 to 10.
 * GetValue serves both to pick amounts that fit the min/max range and to set each new effect's
 * value, so both come from one formula.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using System.Collections.Frozen;

namespace Telmetra.Thronedream.Model.Units.Effects;

internal class HealResidentUnitDamageAbilityEffectFactory : IEffectFactory
{
    private readonly IGameParameters GameParameters;
    private readonly IUnitService UnitService;

    private readonly ResourceAmount Cost;

    /// <summary>
    /// Only Location, LocalCondition and Character are keys. GetValue therefore requires the base
    /// card to be one of these types, because the FrozenDictionary indexer throws
    /// KeyNotFoundException for any other type.
    /// </summary>
    private readonly FrozenDictionary<CardType, ConsoleVariableFloat> ValueMultiplierTable;

    public HealResidentUnitDamageAbilityEffectFactory(IConsoleVariables consoleVariables, IGameParameters gameParameters, IUnitService unitService, ResourceAmount cost)
    {
        GameParameters = gameParameters;
        UnitService = unitService;
        Cost = cost;
        // The table stores the variable objects, not their numbers, so GetValue reads .Value on
        // each call instead of a number cached at construction.
        ValueMultiplierTable = new Dictionary<CardType, ConsoleVariableFloat>
        {
            { CardType.Location, consoleVariables.GetVar<LocationValueMultiplerConsoleVar>() },
            { CardType.LocalCondition, consoleVariables.GetVar<LocalConditionValueMultiplerConsoleVar>() },
            { CardType.Character, consoleVariables.GetVar<CharacterValueMultiplerConsoleVar>() },
        }.ToFrozenDictionary();
    }

    public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
    {
        // Only one character ability can be present at a time
        if (effectContext.PeerEffects.Any(e => e is Characters.Loyalty.ColocatedCharactersGetLoyaltyModifierAtEndOfTurnEffect || e is DealDamageToAdjacentUnitAbilityEffect))
        {
            return new List<IEffect>();
        }

        // Only one instance of the effect can be present at a time. Additionally, the "(but only if it has Loyalty)"
        // language should only be used once per card.
        bool useAdditionalLanguage = effectContext.PeerEffects.Any(e => e is HealResidentUnitDamageAbilityEffect);

        // If the additional language is already beign used, only allow this effect to exist on a character card at the end of planning
        if (useAdditionalLanguage && effectContext.Location != EffectLocation.Planning_Character_Loyalty)
        {
            return new List<IEffect>();
        }

        // The last two arguments bound the amount to 1..10. With the default multipliers, amount 3
        // on a Location outside the loyalty location is priced as CalculateValue(15), and on a
        // Character as CalculateValue(21).
        return EffectFactoryHelper
            .GetEffects(amount => GetValue(amount, effectContext), minValue, maxValue,
                        a => new HealResidentUnitDamageAbilityEffect(GetValue(a, effectContext), null, a, Cost, useAdditionalLanguage), 1, 10)
            .ToList();
    }

    private double GetValue(int amount, EffectSynthesisContext effectContext)
    {
        // For example, a Character card (default 7) at Planning_Character_Loyalty with amount 2 is
        // priced as CalculateValue(2 * 7 * MaxLoyaltyEffectValueMultiplier). The same amount
        // anywhere else is priced as CalculateValue(14).
        double multiplier = ValueMultiplierTable[effectContext.BaseCard.CardType].Value;
        // Boost the value around Loyalty gain
        if (effectContext.Location == EffectLocation.Planning_Character_Loyalty)
        {
            multiplier *= GameParameters.MaxLoyaltyEffectValueMultiplier;
        }
        return UnitService.CalculateValue(amount * multiplier);
    }

    /// <summary>
    /// The three nested types serve only as keys for GetVar. Each attribute supplies the variable
    /// name and its default multiplier: 5.0 for location, 5.0 for local condition and 7 for
    /// character.
    /// </summary>
    [ConsoleVar("Units_TargetedHeal_OnLocation_ValueMultiplier", 5.0f, "The value / cost of the targetted heal ability on a location is X multiplied by this value.")]
    private class LocationValueMultiplerConsoleVar : ConsoleVariableFloat
    {
        public LocationValueMultiplerConsoleVar()
        { }
    }

    [ConsoleVar("Units_TargetedHeal_OnLocalCondition_ValueMultiplier", 5.0f, "The value / cost of the targetted heal ability on a local condition is X multiplied by this value.")]
    private class LocalConditionValueMultiplerConsoleVar : ConsoleVariableFloat
    {
        public LocalConditionValueMultiplerConsoleVar()
        { }
    }

    [ConsoleVar("Units_TargetedHeal_OnCharacter_ValueMultiplier", 7f, "The value / cost of the targetted heal ability on a character is X multiplied by this value.")]
    private class CharacterValueMultiplerConsoleVar : ConsoleVariableFloat
    {
        public CharacterValueMultiplerConsoleVar()
        { }
    }
}
