/*
 * Offers only threat-side ColocatedUnitsDealModifiedDamageEffect candidates, and none if the card
 * already has one. Each value scales with a console-variable multiplier and is spread over the
 * player's battlefield locations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using UnityEngine;

namespace Telmetra.Thronedream.Model.Units.Effects;

class ColocatedUnitsDealModifiedDamageEffectFactory : IEffectFactory
{
	private readonly IUnitService UnitService;
	private readonly IZoneService ZoneService;
	private readonly IConsoleVariables ConsoleVariables;

	public ColocatedUnitsDealModifiedDamageEffectFactory(
		IUnitService unitService,
		IZoneService zoneService,
		IConsoleVariables consoleVariables)
	{
		UnitService = unitService;
		ZoneService = zoneService;
		ConsoleVariables = consoleVariables;
	}

	public List<IEffect> CreateEffects(
		double minValue, double maxValue, EffectSynthesisContext effectContext)
	{
		if(effectContext.PeerEffects.Any(e => e is ColocatedUnitsDealModifiedDamageEffect))
		{
			return new();
		}
		else
		{
			var cards = ZoneService.GetCards(
				effectContext.State,
				CardType.Location,
				CardZone.Battlefield,
				CardOwnershipQuery.Player);
			// Spreads the value over player locations: with 4 locations each effect is priced at
			// 1.25 / 4 = 0.3125 of its base. The location count is also passed to GetEffects
			// alongside 1.
			float effectedFractionMultiplier = 1.25f / cards.Length;
			return EffectFactoryHelper.GetEffects(
				(amount) => GetValue(amount, effectedFractionMultiplier),
				minValue,
				maxValue,
				(amount) => new ColocatedUnitsDealModifiedDamageEffect(
					GetValue(amount, effectedFractionMultiplier),
					amount,
					false),
				1,
				cards.Length).ToList();
		}
	}

	private double GetValue(int amount, double effectedFractionMultiplier)
	{
		// The multiplier is read on every call, so a changed console variable affects later
		// pricing. Its sign is reapplied after CalculateValue receives the magnitude.
		float multiplier = ConsoleVariables.GetVar<ThreatUnitsDealModifiedDamageEffect_Value_AmountMultiplierConsoleVar>().Value;
		return UnitService.CalculateValue(amount * Math.Abs(multiplier)) * Math.Sign(multiplier) * effectedFractionMultiplier;
	}
}
