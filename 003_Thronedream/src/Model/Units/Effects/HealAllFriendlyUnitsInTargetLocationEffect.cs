/*
 * Lets the player pick one of their own locations and heals every damaged friendly unit there by
 * Amount. Play happens in two steps. OnPlay lists the qualifying locations and asks the targeting
 * service for a choice, passing this effect along. OnTargetSelected then applies the heals at the
 * chosen location, while GetTargetInstruction words the pending choice. The mutual-exclusion
 * marker is what the matching factory checks to keep this effect off cards that already carry
 * another marked effect.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Targetting;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;

namespace Telmetra.Thronedream.Model.Units.Effects;

/// <summary>
/// Represents an effect that lets the player select a location in which all damaged friendly units heal.
/// </summary>
internal class HealAllFriendlyUnitsInTargetLocationEffect
	: EffectBase,
	  IOnPlayEffect,
	  IOnTargetInteracted,
	  IMutuallyExclusiveEffectOnActionCards
{
	/// <summary>
	/// The amount to heal.
	/// </summary>
	public int Amount { get; }

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="value"></param>
	/// <param name="amount"></param>
	public HealAllFriendlyUnitsInTargetLocationEffect(double value, int amount) : base(value)
	{
		Amount = amount;
	}

	#region EffectBase Members

	/// <inheritdoc />
	public override string GetDescription(EffectContext context)
	{
		return $"All friendly units in target location heal {Amount} damage";
	}

	/// <inheritdoc />
	public override IEffectCore ToEffectCore(EffectContext context)
	{
		return new HealAllFriendlyUnitsInTargetLocationEffectCore(Amount);
	}

	#endregion

	#region IOnPlayEffect Members

	/// <inheritdoc />
	public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider)
	{
		IZoneService cardService = serviceProvider.GetRequiredService<IZoneService>();
		IBoardService boardService = serviceProvider.GetRequiredService<IBoardService>();
		List<int> targetableCardIds = [];
		// Only player-owned location cards in the Stack zone are considered. Of those, only the
		// ones with at least one damaged friendly unit become targets, so no offered location
		// would be left with nothing to heal.
		foreach (Card stackCard in cardService.GetCards(state, CardType.Location, CardZone.Stack, CardOwnershipQuery.Player))
		{
			if (boardService.GetResidentCards(state, stackCard.BoardPosition)
			    .Any(c => c.IsOwnedByPlayer && c.CardType == CardType.Unit && c.Damage > 0))
			{
				targetableCardIds.Add(stackCard.ID);
			}
		}

		// When no location qualifies, no selection is requested and the state comes back
		// unchanged, so the effect does nothing.
		if (targetableCardIds.Count > 0)
		{
			state = serviceProvider.GetRequiredService<ITargettingService>().PlayerToSelectTargetCard(
				state,
				card,
				targetableCardIds.ToImmutableArray(),
				this,
				"Select target location");
		}

		return state;
	}

	#endregion

	#region IOnTargetInteracted Members

	/// <inheritdoc />
	public GameState OnTargetSelected(
		GameState state,
		Card card,
		int targetID,
		IServiceProvider serviceProvider)
	{
		ICardService cardService = serviceProvider.GetRequiredService<ICardService>();
		IBoardService boardService = serviceProvider.GetRequiredService<IBoardService>();
		IUnitService unitService = serviceProvider.GetRequiredService<IUnitService>();
		Card selectedCard = cardService.GetCard(state, targetID);
		// The residents are re-read from the state given at selection and filtered again for
		// damaged friendly units, the same test OnPlay used.
		foreach (Card residentCard in boardService.GetResidentCards(state, selectedCard.BoardPosition))
		{
			if (residentCard.IsOwnedByPlayer && residentCard.CardType == CardType.Unit && residentCard.Damage > 0)
			{
				// HealUnit returns a tuple whose first item is the updated state, and chaining it
				// keeps every heal.
				state = unitService.HealUnit(state, residentCard, Amount).Item1;
			}
		}

		return state;
	}

	/// <inheritdoc />
	public string GetTargetInstruction(
		GameState state,
		Card card,
		int targetID,
		IServiceProvider serviceProvider)
	{
		Card selectedCard = serviceProvider.GetRequiredService<ICardService>().GetCard(state, targetID);
		// The text shows the full Amount, not capped by any unit's actual damage.
		return $"Heal {Amount} damage from all friendly units in {selectedCard.Name}";
	}

	#endregion
}
