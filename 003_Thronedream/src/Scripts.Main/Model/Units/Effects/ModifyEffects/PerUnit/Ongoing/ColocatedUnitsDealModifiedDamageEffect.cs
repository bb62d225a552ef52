/*
 * An ongoing effect that adds Amount combat damage to every unit of one side sharing the card's
 * board position, with EffectsPlayerUnits choosing player or threat. Combat queries it per unit
 * through GetDamageModifier, which answers Amount only for matching units. Playing or removing the
 * card runs one routine that bumps the version of each matching battlefield unit and writes it
 * into the returned state. The description and explanation text follow the same side flag.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Utility;
using UnityEngine;

namespace Telmetra.Thronedream.Model.Units.Effects;

/// <summary>
/// Units of the affected side in the same location as this card deal +Amount combat damage.
/// </summary>
public class ColocatedUnitsDealModifiedDamageEffect : EffectBase, IOnPlayEffect, IOnRemovedEffect, IPerUnitCombatDamageModifyingEffect
{
	private static readonly List<string> _PlayerExplanations_Threat = new()
	{
		@"<title>Threat Combat Damage Here X</title> - All threat units in this location deal +X combat damage",
	};

	private static readonly List<string> _PlayerExplanations_Friendly = new()
	{
		@"<title>Friendly Combat Damage Here X</title> - All friendly units in this location deal +X combat damage",
	};

	public int Amount { get; }
	public bool EffectsPlayerUnits { get; }

	public ColocatedUnitsDealModifiedDamageEffect(
		double value, int amount, bool effectsPlayerUnits)
		: base(value)
	{
		Amount = amount;
		EffectsPlayerUnits = effectsPlayerUnits;
	}

	public override string GetDescription(
		 EffectContext context)
	{
		string alliance = (EffectsPlayerUnits) ? "Friendly" : "Threat";
		return $"{alliance} Combat Damage Here +{Amount}";
	}

	public override IReadOnlyList<string> GetPlayerExplanation(
		 EffectContext context)
	{
		if(EffectsPlayerUnits)
		{
			return _PlayerExplanations_Friendly;
		}
		else
		{
			return _PlayerExplanations_Threat;
		}
	}

	public override IEffectCore ToEffectCore(EffectContext context)
	{
		return new ColocatedUnitsDealModifiedDamageEffectCore(EffectsPlayerUnits);
	}

	public GameState OnPlay(
		GameState state,
		Card card,
		IServiceProvider serviceProvider)
	{
		(state, _) = OnPlayedOrRemoved(state, card, serviceProvider);
		return state;
	}

	public (GameState state, Card card) OnRemoved(GameState state, Card card, IServiceProvider serviceProvider)
	{
		return OnPlayedOrRemoved(state, card, serviceProvider);
	}

	/// <summary>
	/// Scans both owners' battlefield units. If the effect's own card is among the matches, its
	/// updated copy is returned so callers don't keep the older version.
	/// </summary>
	private (GameState state, Card card) OnPlayedOrRemoved(
		GameState state,
		Card card,
		IServiceProvider serviceProvider)
	{
		var zoneService = serviceProvider.GetRequiredService<IZoneService>();
		var cardService = serviceProvider.GetRequiredService<ICardService>();
		var cards = zoneService.GetCards(state, CardType.Unit, CardZone.Battlefield, CardOwnershipQuery.Both);
		for(int i = 0; i < cards.Length; i++)
		{
			var c = cards[i];
			if(c.IsOwnedByPlayer == EffectsPlayerUnits &&
			   c.BoardPosition == card.BoardPosition)
			{
				// The result of IncrementVersion is kept and stored through cardService.Update,
				// and the state threaded through the loop accumulates every update.
				c = c.IncrementVersion();
				state = cardService.Update(state, c);
				if(c.ID == card.ID)
				{
					card = c;
				}
			}
		}
		return (state, card);
	}

	bool IPerUnitCombatDamageModifyingEffect.EffectsPlayerSide(
		GameState state,
		Card card,
		IServiceProvider serviceProvider)
	{
		return EffectsPlayerUnits;
	}

	/// <summary>
	/// A player-side effect with Amount 2 gives +2 to a player unit at the same board position, and
	/// 0 to a threat unit there or to any unit elsewhere.
	/// </summary>
	int IPerUnitCombatDamageModifyingEffect.GetDamageModifier(GameState state, Card card, Card unit, IServiceProvider serviceProvider)
	{
		if(card.BoardPosition != unit.BoardPosition || unit.IsOwnedByPlayer != EffectsPlayerUnits)
		{
			return 0;
		}

		return Amount;
	}
}
