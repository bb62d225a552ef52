/*
 * Builds ranged-damage ability effects for card synthesis and prices each one as Amount times a
 * per-card-type multiplier read from console variables. CreateEffects declines when a peer effect
 * is already this ranged ability or is anti-aggressively themed. Otherwise it picks the multiplier
 * from the base card's type, and in local-condition planning it scales that multiplier down as the
 * player's location count grows. The shared helper receives a value function and a constructor
 * that both call GetValue with that multiplier, so each effect's stored value matches the value
 * used to choose it.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects;

class DealDamageToAdjacentUnitAbilityEffectFactory(
    IUnitService unitService,
    IZoneService zoneService,
    IConsoleVariables consoleVariables
) : IEffectFactory
{
    [ConsoleVar(
        "Units_RangedAttack_OnUnit_ValueMultiplier",
        3f,
        "The value / cost of a ranged attack on a unit is X multiplied by this value."
    )]
    private class UnitValueMultiplier : ConsoleVariableFloat { }

    [ConsoleVar(
        "Units_RangedAttack_OnCharacter_ValueMultiplier",
        3f,
        "The value / cost of a ranged attack on a character is X multiplied by this value."
    )]
    private class CharacterValueMultiplier : ConsoleVariableFloat { }

    [ConsoleVar(
        "Units_RangedAttack_OnLocalCondition_ValueMultiplier",
        4f,
        "The value / cost of a ranged attack on a local condition is X multiplied by this value."
    )]
    private class LocalConditionValueMultiplier : ConsoleVariableFloat { }

    [ConsoleVar(
        "Units_RangedAttack_OnLocalCondition_NumLocationsMultiplier_Exponent",
        -0.45f,
        "The value multiplier is multiplied by the number of locations to the power of this. At 0, the number of locations factor cancels out. At <0 the multiplier is smaller as the number of locations increases."
    )]
    private class LocalCondition_NumLocationsFactor_ExponentConsoleVar : ConsoleVariableFloat { }

    [ConsoleVar(
        "Units_RangedAttack_OnLocalCondition_NumLocationsMultiplier_Min",
        0.50f,
        "The minimum value of the num locations multiplier in working out the value of ranged attack on local conditions."
    )]
    private class LocalCondition_NumLocationsFactor_MinConsoleVar : ConsoleVariableFloat { }

    [ConsoleVar(
        "Units_RangedAttack_OnLocation_ValueMultiplier",
        2f,
        "The value / cost of a ranged attack on a location is X multiplied by this value."
    )]
    private class LocationValueMultiplier : ConsoleVariableFloat { }

    private readonly IUnitService UnitService = unitService;
    private readonly IZoneService ZoneService = zoneService;
    /// <summary>
    /// Covers four card types; a base card type missing from this table makes the indexer in
    /// CreateEffects throw KeyNotFoundException.
    /// </summary>
    private readonly FrozenDictionary<CardType, ConsoleVariableFloat> ValueMultiplierTable =
        new Dictionary<CardType, ConsoleVariableFloat>
        {
            { CardType.Location, consoleVariables.GetVar<LocationValueMultiplier>() },
            { CardType.LocalCondition, consoleVariables.GetVar<LocalConditionValueMultiplier>() },
            { CardType.Character, consoleVariables.GetVar<CharacterValueMultiplier>() },
            { CardType.Unit, consoleVariables.GetVar<UnitValueMultiplier>() },
        }.ToFrozenDictionary();
    private readonly LocalCondition_NumLocationsFactor_ExponentConsoleVar PlayerLocalCondition_NumLocationsFactor_Exponent =
        consoleVariables.GetVar<LocalCondition_NumLocationsFactor_ExponentConsoleVar>();
    private readonly LocalCondition_NumLocationsFactor_MinConsoleVar PlayerLocalCondition_NumLocationsFactor_Min =
        consoleVariables.GetVar<LocalCondition_NumLocationsFactor_MinConsoleVar>();

    public List<IEffect> CreateEffects(
        double minValue,
        double maxValue,
        EffectSynthesisContext effectContext
    )
    {
        // Prevents two ranged abilities on one card and keeps the ability off cards that carry
        // anti-aggressive effects.
        if (
            effectContext.PeerEffects.Any(e =>
                e is DealDamageToAdjacentUnitAbilityEffect
                || IAntiAggressivelyThemedEffect.IsAntiAggressivelyThemed(e)
            )
        )
        {
            return [];
        }

        double multiplier = ValueMultiplierTable[effectContext.BaseCard.CardType].Value;
        // Only the Planning_ConditionLocal location gets the location-count factor; every other
        // location uses the table multiplier unchanged.
        if (effectContext.Location == EffectLocation.Planning_ConditionLocal)
        {
            // Counts the Location cards on the board that the player owns.
            int numLocations = ZoneService
                .GetCards(effectContext.State, CardType.Location, CardZone.Board, CardOwnershipQuery.Player)
                .Length;
            // The factor is max(n^exponent, minimum), with n floored at 1 so that zero locations
            // gives 1 rather than infinity. With the defaults (4, -0.45, 0.5), 1 location keeps 4,
            // and 4 locations give about 4 × 0.54 ≈ 2.14. At 5 or more locations the factor hits
            // the 0.5 floor, giving 2.
            multiplier *= Math.Max(
                Math.Pow(
                    Math.Max(1, numLocations),
                    PlayerLocalCondition_NumLocationsFactor_Exponent.Value
                ),
                PlayerLocalCondition_NumLocationsFactor_Min.Value
            );
        }

        return EffectFactoryHelper
            .GetEffects(
                amount => GetValue(amount, multiplier),
                minValue,
                maxValue,
                amount =>
                    new DealDamageToAdjacentUnitAbilityEffect(
                        GetValue(amount, multiplier),
                        null,
                        amount
                    ),
                1,
                10
            )
            .ToList();
    }

    private double GetValue(int amount, double multiplier)
    {
        // The unit service computes the value from amount × multiplier; for example, Amount 2 on a
        // Unit card with the default 3 passes 6.
        return UnitService.CalculateValue(amount * multiplier);
    }
}
