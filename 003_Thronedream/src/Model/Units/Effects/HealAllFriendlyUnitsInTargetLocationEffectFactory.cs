/*
 * Produces candidate location-wide heal effects for card synthesis. Each heal amount is valued as
 * a single-unit heal, scaled by a multiplier and then by an expected number of healed units. Both
 * tunables are console variables resolved in the constructor. CreateEffects returns nothing when
 * the card already carries any effect with the mutual-exclusion marker. Otherwise it passes
 * GetValue, a constructor lambda and amounts 1 to 12 to EffectFactoryHelper.GetEffects.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects;

/// <summary>
/// Generates <see cref="HealAllFriendlyUnitsInTargetLocationEffect"/> effects to be played on cards.
/// </summary>
internal class HealAllFriendlyUnitsInTargetLocationEffectFactory : IEffectFactory
{
	private readonly IUnitService UnitService;
	private readonly ValueMultiplierConsoleVar ValueMultiplier;
	/// <summary>
	/// This is a pricing assumption only; OnTargetSelected heals however many damaged friendly
	/// units are actually present.
	/// </summary>
	private readonly ExpectedNumTargetUnitsConsoleVar ExpectedNumTargetUnits;

	public HealAllFriendlyUnitsInTargetLocationEffectFactory(
		IUnitService unitService,
		IConsoleVariables consoleVariables)
	{
		UnitService = unitService;
		ValueMultiplier = consoleVariables.GetVar<ValueMultiplierConsoleVar>();
		ExpectedNumTargetUnits = consoleVariables.GetVar<ExpectedNumTargetUnitsConsoleVar>();
	}

	#region IEffectFactory Members

	/// <inheritdoc />
	public List<IEffect> CreateEffects(
		double minValue,
		double maxValue,
		EffectSynthesisContext effectContext)
	{
		// Check.
		if (effectContext.PeerEffects.Any(e => e is IMutuallyExclusiveEffectOnActionCards))
		{
			return []; // Don't allow mutually exclusive effects on the same card.
		}

		// Get.
		return EffectFactoryHelper
			.GetEffects(
				GetValue,
				minValue,
				maxValue,
				amount => new HealAllFriendlyUnitsInTargetLocationEffect(
					GetValue(amount),
					amount),
				minAmount: 1,
				maxAmount: 12) // Target location usually doesn't have a full stack.
			.ToList();
	}

	#endregion

	#region Private Members

	/// <summary>
	/// Gets the effect's value.
	/// </summary>
	/// <param name="amount"></param>
	/// <returns></returns>
	private double GetValue(int amount)
	{
		// With the defaults of 1 and 2.5, an amount of 4 is valued at CalculateValue(4) * 2.5. The
		// expected unit count multiplies the result after the unit service prices it, not the
		// amount passed in.
		return UnitService.CalculateValue(amount * ValueMultiplier.Value) * ExpectedNumTargetUnits.Value;
	}

	/// <summary>
	/// Defines the Units_HealAllFriendlyUnitsInTargetLocation_ValueMultiplier console variable.
	/// </summary>
	[ConsoleVar("Units_HealAllFriendlyUnitsInTargetLocation_ValueMultiplier", 1f,
		description: "The value / cost of healing all friendly units in a target location is" +
		             " X multiplied by this value by Units_HealAllFriendlyUnitsInTargetLocation_ExpectedNumTargetUnits.")]
	private class ValueMultiplierConsoleVar : ConsoleVariableFloat;

	/// <summary>
	/// The default of 2.5 treats a typical target location as holding two or three damaged friendly
	/// units when the effect is priced.
	/// </summary>
	[ConsoleVar("Units_HealAllFriendlyUnitsInTargetLocation_ExpectedNumTargetUnits", 2.5f,
		description: "The expected number of target units to heal in a location." +
		             " This is used to calculate the value of the effect.")]
	private class ExpectedNumTargetUnitsConsoleVar : ConsoleVariableFloat;

	#endregion
}
