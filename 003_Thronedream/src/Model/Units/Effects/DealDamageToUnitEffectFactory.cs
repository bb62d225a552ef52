/*
 * Builds candidate direct-damage effects for card synthesis, pricing each damage amount through
 * the unit service after scaling it by a tunable multiplier. The constructor resolves the
 * multiplier console variable once. CreateEffects refuses to add a second such effect to a card.
 * It caps damage from the top of the current card value range, then passes GetValue, a constructor
 * lambda and the bounds 1 to that cap to EffectFactoryHelper.GetEffects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards.Generation;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects;

/// <summary>
/// Generates <see cref="DealDamageToUnitEffect"/> effects to be played on cards.
/// </summary>
internal class DealDamageToUnitEffectFactory : IEffectFactory
{
	private readonly IUnitService UnitService;
	private readonly IProgressionService ProgressionService;

	public DealDamageToUnitEffectFactory(
		IUnitService unitService,
		IProgressionService progressionService,
		IConsoleVariables consoleVariables)
	{
		UnitService = unitService;
		ProgressionService = progressionService;

		// The console variable object is resolved once here, and GetValue reads its Value on every
		// call.
		ValueMultiplier = consoleVariables.GetVar<DealDamageToUnitEffect_ValueMultiplierConsoleVar>();
	}

	#region IEffectFactory Members

	/// <inheritdoc />
	public List<IEffect> CreateEffects(
		double minValue,
		double maxValue,
		EffectSynthesisContext effectContext)
	{
		// Check.
		if (effectContext.PeerEffects.Any(e => e is DealDamageToUnitEffect))
		{
			return []; // Don't allow multiple DealDamageToUnitEffect effects to be played on a card.
		}

		// Get.
		double maxCardValue = ProgressionService.GetCardValueRange(effectContext.State).Item2;
		// The cap is three quarters of the strength the unit service gives for the highest card
		// value, rounded up, so a strength of 10 gives ceil(7.5) = 8.
		int maxDamage = (int)Math.Ceiling(UnitService.CalculateStrength(maxCardValue) * 0.75);

		return EffectFactoryHelper
			.GetEffects(
				GetValue,
				minValue,
				maxValue,
				amount => new DealDamageToUnitEffect(
					GetValue(amount),
					amount),
				minAmount: 1,
				maxAmount: maxDamage)
			.ToList();
	}

	#endregion

	#region Private Members

	private readonly DealDamageToUnitEffect_ValueMultiplierConsoleVar ValueMultiplier;

	/// <summary>
	/// Gets the effect's value.
	/// </summary>
	/// <param name="amount"></param>
	/// <returns></returns>
	private double GetValue(int amount)
	{
		// The amount is scaled before the unit service prices it, so with the default multiplier
		// of 0.75, 4 damage is priced as CalculateValue(3.0).
		return UnitService.CalculateValue(amount * ValueMultiplier.Value);
	}

	/// <summary>
	/// Defines the DealDamageToUnitEffect_ValueMultiplier console variable.
	/// </summary>
	[ConsoleVar("Units_DealDamageToUnit_ValueMultiplier", 0.75f,
		description: "The value / cost of dealing direct damage to a unit is X multiplied by this value.")]
	private class DealDamageToUnitEffect_ValueMultiplierConsoleVar : ConsoleVariableFloat;

	#endregion
}
