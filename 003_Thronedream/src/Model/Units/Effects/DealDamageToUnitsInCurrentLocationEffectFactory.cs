using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards.Generation;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects;

/// <summary>
/// Generates <see cref="DealDamageToUnitsInCurrentLocationEffect"/> effects to be played on cards.
/// </summary>
internal class DealDamageToUnitsInCurrentLocationEffectFactory : IEffectFactory
{
	private readonly IUnitService UnitService;

	public DealDamageToUnitsInCurrentLocationEffectFactory(
		IUnitService unitService,
		IConsoleVariables consoleVariables)
	{
		UnitService = unitService;

		ValueMultiplier = consoleVariables.GetVar<ValueMultiplierConsoleVar>();
	}

	#region IEffectFactory Members

	/// <inheritdoc />
	public List<IEffect> CreateEffects(
		double minValue,
		double maxValue,
		EffectSynthesisContext effectContext)
	{
		// Check.
		if (effectContext.PeerEffects.Any(e => e is DealDamageToUnitsInCurrentLocationEffect))
		{
			// Peer effects already chosen for the card are checked, so each card gets at most one
			// of these. The cap below is a fixed 32 and is not derived from progression.
			return []; // Don't allow multiple DealDamageToUnitsInCurrentLocationEffect effects to be played on a card.
		}

		// Get.
		return EffectFactoryHelper
			.GetEffects(
				GetValue,
				minValue,
				maxValue,
				amount => new DealDamageToUnitsInCurrentLocationEffect(
					GetValue(amount),
					amount),
				minAmount: 1,
				maxAmount: 32)
			.ToList();
	}

	#endregion

	#region Private Members

	private readonly ValueMultiplierConsoleVar ValueMultiplier;

	/// <summary>
	/// Gets the effect's value.
	/// </summary>
	/// <param name="amount"></param>
	/// <returns></returns>
	private double GetValue(int amount)
	{
		// Both the multiplier and the result are negated. With the default -0.75, amount 4 becomes
		// CalculateValue(3), and the effect's value is -CalculateValue(3).
		return -UnitService.CalculateValue(amount * -ValueMultiplier.Value);
	}

	/// <summary>
	/// Defines the Units_DealDamageToUnitsInCurrentLocation_ValueMultiplier console variable.
	/// </summary>
	[ConsoleVar("Units_DealDamageToUnitsInCurrentLocation_ValueMultiplier", -0.75f,
		description: "The value / cost of dealing damage to units in current location (threat) is X multiplied " +
		             "by this value.")]
	private class ValueMultiplierConsoleVar : ConsoleVariableFloat;
	#endregion
}
