/*
 * Generates and prices ColocatedUnitsDealLessDamageEffect candidates for card synthesis.
 * CreateEffects decides whether to offer the same-side variant, the opposite-side variant or both.
 * AddEffects prices each variant with a signed multiplier looked up by effect owner, base card
 * type and side. It then adjusts that multiplier for loyalty slots and, on player local
 * conditions, for the number of player locations on the battlefield.
 * EffectFactoryHelper.GetEffects turns the value function and constructor into candidates. Two
 * public methods price single effects for player units tied to a location or unit ID, and all
 * pricing goes through GetValue.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects;

/// <summary>
/// Creates <see cref="ColocatedUnitsDealLessDamageEffect"/>.
/// </summary>
class ColocatedUnitsDealLessDamageEffectFactory : IEffectFactory
{
	/// <summary>
	/// Each nested type registers a tunable float under the attribute's name and default. The
	/// disadvantage defaults are negative, which GetValue turns into a negative value, while the
	/// advantage defaults are positive.
	/// </summary>
	[ConsoleVar("Units_CombatDisadvantage_OnPlayerCharacter_ValueMultiplier", -1.25f,
		"The value / cost of combat disadvantage on a player character is X multiplied by this value.")]
	class PlayerCharacterDisadvantageValueMultiplier : ConsoleVariableFloat { }

	[ConsoleVar("Units_CombatDisadvantage_OnThreatUnit_ValueMultiplier", -1f,
		"The value / cost of combat disadvantage on a threat unit is X multiplied by this value.")]
	class ThreatUnitDisadvantageValueMultiplier : ConsoleVariableFloat { }

	[ConsoleVar("Units_CombatAdvantage_OnPlayerUnit_ValueMultiplier", 3.7f,
		"The value / cost of combat advantage on a player unit is X multiplied by this value.")]
	class PlayerUnitAdvantageValueMultiplier : ConsoleVariableFloat { }

	[ConsoleVar("Units_CombatAdvantage_OnPlayerCharacter_ValueMultiplier", 3f,
		"The value / cost of combat advantage on a player character is X multiplied by this value.")]
	class PlayerCharacterAdvantageValueMultiplier : ConsoleVariableFloat { }

	[ConsoleVar("Units_CombatDisadvantage_OnPlayerLocalCondition_ValueMultiplier", -1.25f,
		"The value / cost of combat disadvantage on a player local condition is X multiplied by this value.")]
	class PlayerLocalConditionDisadvantageValueMultiplier : ConsoleVariableFloat { }

	[ConsoleVar("Units_CombatDisadvantage_OnPlayerLocation_ValueMultiplier", -1.25f,
		"The value / cost of combat disadvantage on a player location is X multiplied by this value.")]
	class PlayerLocationDisadvantageValueMultiplier : ConsoleVariableFloat { }

	[ConsoleVar("Units_CombatDisadvantage_OnThreatLocalCondition_ValueMultiplier", -1f,
		"The value / cost of combat disadvantage on a threat local condition is X multiplied by this value.")]
	class ThreatLocalConditionDisadvantageValueMultiplier : ConsoleVariableFloat { }

	[ConsoleVar("Units_CombatAdvantage_OnPlayerLocalCondition_ValueMultiplier", 2f,
		"The value / cost of combat advantage on a player local condition is X multiplied by this value.")]
	class PlayerLocalConditionAdvantageValueMultiplier : ConsoleVariableFloat { }

	[ConsoleVar("Units_CombatAdvantage_OnPlayerLocation_ValueMultiplier", 2f,
		"The value / cost of combat advantage on a player location is X multiplied by this value.")]
	class PlayerLocationAdvantageValueMultiplier : ConsoleVariableFloat { }

	/// <summary>
	/// Together with the minimum below, this shapes the location factor that AddEffects applies to
	/// same-side player local conditions; the worked numbers are at that calculation.
	/// </summary>
	[ConsoleVar("Units_CombatAdvantage_OnPlayerLocalCondition_NumLocationsMultiplier_Exponent", -0.45f,
		"The value multiplier is multiplied by the number of locations to the power of this. At 0, the number of locations factor " +
		"cancels out. At <0 the multiplier is smaller as the number of locations increases.")]
	class PlayerLocalCondition_NumLocationsFactor_ExponentConsoleVar : ConsoleVariableFloat { }

	[ConsoleVar("Units_CombatAdvantage_OnPlayerLocalCondition_NumLocationsMultiplier_Min", 0.5f,
		"The minimum value of the num locations multiplier in working out the value of combat advantage on local conditions.")]
	class PlayerLocalCondition_NumLocationsFactor_MinConsoleVar : ConsoleVariableFloat { }

	/// <summary>
	/// Keyed by (effect owner, base card type, whether the effect hits the card's own side). Any
	/// combination absent here, such as a threat unit's same-side variant, makes AddEffects return
	/// no effects.
	/// </summary>
	readonly FrozenDictionary<(CardOwner owner, CardType cardType, bool effectsSameSide), ConsoleVariableFloat> ValueMultiplierTable;
	readonly IGameParameters GameParameters;
	readonly IUnitService UnitService;
	readonly IZoneService ZoneService;
	readonly PlayerLocalCondition_NumLocationsFactor_ExponentConsoleVar PlayerLocalCondition_NumLocationsFactor_Exponent;
	readonly PlayerLocalCondition_NumLocationsFactor_MinConsoleVar PlayerLocalCondition_NumLocationsFactor_Min;

	public ColocatedUnitsDealLessDamageEffectFactory(
		IGameParameters gameParameters,
		IUnitService unitService,
		IZoneService zoneService,
		IConsoleVariables consoleVariables)
	{
		GameParameters = gameParameters;
		UnitService = unitService;
		ZoneService = zoneService;
		// The table holds the console variable objects, not their values, so each later .Value
		// read picks up the current setting.
		ValueMultiplierTable = new Dictionary<(CardOwner owner, CardType cardType, bool effectsSameSide), ConsoleVariableFloat>()
		{
			[(CardOwner.Player, CardType.Character, true)] = consoleVariables.GetVar<PlayerCharacterDisadvantageValueMultiplier>(),
			[(CardOwner.Player, CardType.Character, false)] = consoleVariables.GetVar<PlayerCharacterAdvantageValueMultiplier>(),
			[(CardOwner.Player, CardType.LocalCondition, true)] = consoleVariables.GetVar<PlayerLocalConditionDisadvantageValueMultiplier>(),
			[(CardOwner.Player, CardType.LocalCondition, false)] = consoleVariables.GetVar<PlayerLocalConditionAdvantageValueMultiplier>(),
			[(CardOwner.Threat, CardType.LocalCondition, false)] = consoleVariables.GetVar<ThreatLocalConditionDisadvantageValueMultiplier>(),
			[(CardOwner.Player, CardType.Unit, false)] = consoleVariables.GetVar<PlayerUnitAdvantageValueMultiplier>(),
			[(CardOwner.Threat, CardType.Unit, false)] = consoleVariables.GetVar<ThreatUnitDisadvantageValueMultiplier>(),
			[(CardOwner.Player, CardType.Location, true)] = consoleVariables.GetVar<PlayerLocationDisadvantageValueMultiplier>(),
			[(CardOwner.Player, CardType.Location, false)] = consoleVariables.GetVar<PlayerLocationAdvantageValueMultiplier>(),
		}.ToFrozenDictionary();
		PlayerLocalCondition_NumLocationsFactor_Exponent = consoleVariables.GetVar<PlayerLocalCondition_NumLocationsFactor_ExponentConsoleVar>();
		PlayerLocalCondition_NumLocationsFactor_Min = consoleVariables.GetVar<PlayerLocalCondition_NumLocationsFactor_MinConsoleVar>();
	}

	public List<IEffect> CreateEffects(
		double minValue, double maxValue, EffectSynthesisContext effectContext)
	{
		List<IEffect> effects = new();
		// Skips entirely when a peer effect on the card is already one of these, except in the
		// loyalty slot, where that check is bypassed.
		if(effectContext.Location == EffectLocation.Planning_Character_Loyalty ||
		   !effectContext.PeerEffects.Any(e => e is ColocatedUnitsDealLessDamageEffect))
		{
			// Threat ongoing local conditions, removable or not, never get the same-side variant;
			// only the opposite-side one is offered there.
			if(effectContext.Location != EffectLocation.Threat_ConditionLocal_Ongoing &&
				effectContext.Location != EffectLocation.Threat_ConditionLocal_Ongoing_Removable)
			{
				effects.AddRange(AddEffects(minValue, maxValue, effectContext, effectsSameSide: true));
			}
			effects.AddRange(AddEffects(minValue, maxValue, effectContext, effectsSameSide: false));
		}
		return effects;
	}

	public ColocatedUnitsDealLessDamageEffect CreateAtSpecificLocationForPlayerUnit(
		GameState state,
		int amount,
		bool effectsSameSide,
		bool isAdditionalEffect,
		int specificLocationID)
	{
		var numLocations = ZoneService.GetCards(
			state,
			CardType.Location,
			CardZone.Battlefield,
			CardOwnershipQuery.Player).Length;
		// For the opposite-side key with its default 3.7, two player locations give 3.7 × 0.66 ≈
		// 2.44 and five give 3.7 × 0.33 ≈ 1.22.
		var multiplier = ValueMultiplierTable[(CardOwner.Player, CardType.Unit, effectsSameSide)].Value;
		if(numLocations <= 3) // That condition is usually going to be a Power condition from your own location
			multiplier *= 0.66f;
		else // The condition might well be a Threat local condition but then for the player it's good
			multiplier *= 0.33f;
		double value = GetValue(amount, multiplier);
		return new ColocatedUnitsDealLessDamageEffect(
			amount, effectsSameSide, value, isAdditionalEffect, specificLocationID);
	}

	public ColocatedUnitsDealLessDamageEffect CreateAgainstSpecificUnitForPlayerUnit(
		int amount,
		bool effectsSameSide,
		bool isAdditionalEffect,
		int specificUnitID)
	{
		// Targeting one unit is priced at a quarter of the player-unit multiplier: with the
		// opposite-side default 3.7 and amount 2, GetValue receives 0.925 and CalculateValue sees
		// 1.85.
		var multiplier = ValueMultiplierTable[(CardOwner.Player, CardType.Unit, effectsSameSide)].Value * 0.25f;
		double value = GetValue(amount, multiplier);
		return new ColocatedUnitsDealLessDamageEffect(
			amount, effectsSameSide, value, isAdditionalEffect, specificUnitID);
	}

	private ImmutableArray<IEffect> AddEffects(
		double minValue,
		double maxValue,
		EffectSynthesisContext context,
		bool effectsSameSide)
	{
		// The same-side variant is withheld whenever any peer effect counts as aggressively
		// themed; the opposite-side variant is unaffected.
		if(effectsSameSide &&
			context.PeerEffects.Any(
				e => IAggressivelyThemedEffect.IsAggressivelyThemed(e)))
		{
			return ImmutableArray<IEffect>.Empty;
		}
		var (effectOwner, cardType) = (context.EffectOwner, context.BaseCard.CardType);
		if(ValueMultiplierTable.TryGetValue((effectOwner, cardType, effectsSameSide), out var valueMultiplierVar))
		{
			double multiplier = valueMultiplierVar.Value;
			// Loyalty slots scale the multiplier, sign included, by the game-wide loyalty value
			// factor.
			if(context.Location == EffectLocation.Planning_Character_Loyalty)
			{
				multiplier *= GameParameters.MaxLoyaltyEffectValueMultiplier;
			}

			// Scale up the player condition value based on how few locations are in the battlefield.
			// This is because player conditions go down as you get more locations, to prevent it from being too strong.
			if(context.Location == EffectLocation.Planning_ConditionLocal && effectsSameSide)
			{
				var numCommittedLocations = ZoneService.GetCards(
					context.State,
					CardType.Location,
					CardZone.Battlefield,
					CardOwnershipQuery.Player).Length;
				// Math.Max(1, …) keeps zero locations from raising 0 to a negative power, which
				// would give infinity. With the defaults, 4 locations give 4^-0.45 ≈ 0.536, 5 give
				// ≈ 0.485, which the 0.5 minimum lifts to 0.5, and one location leaves the factor
				// at 1.
				multiplier *= Math.Max(
					Math.Pow(
						Math.Max(1, numCommittedLocations),
						PlayerLocalCondition_NumLocationsFactor_Exponent.Value),
					PlayerLocalCondition_NumLocationsFactor_Min.Value);
			}
			// Both lambdas capture the final multiplier, so the pricing function passed in matches
			// the value stored on each effect. Generated effects are never marked additional and
			// carry -1 in place of a specific ID.
			return EffectFactoryHelper.GetEffects(
				amount => GetValue(amount, multiplier),
				minValue,
				maxValue,
				amount => new ColocatedUnitsDealLessDamageEffect(
					amount,
					effectsSameSide,
					GetValue(amount, multiplier),
					false,
					-1),
				1,
				10);
		}
		return ImmutableArray<IEffect>.Empty;
	}

	private double GetValue(
		int amount,
		double multiplier)
	{
		// CalculateValue always receives a non-negative input and the sign is reapplied
		// afterwards, so a cost is priced like the matching benefit. For example, amount 2 at
		// -1.25 gives -CalculateValue(2.5), and a zero multiplier gives 0.
		return UnitService.CalculateValue(amount * Math.Abs(multiplier)) * Math.Sign(multiplier);
	}
}
