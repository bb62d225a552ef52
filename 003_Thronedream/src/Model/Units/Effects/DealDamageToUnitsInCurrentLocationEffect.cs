/*
 * Damages each of the player's units that share the played card's board position, skipping the
 * card itself. OnPlay resolves the board and unit services from the provider and threads the
 * immutable game state through each DamageUnit call, keeping only the new state from each result.
 * The predictor applies the same filter without changing state, so callers can learn which cards
 * would be hit. ToEffectCore carries only Amount.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Targetting;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;

namespace Telmetra.Thronedream.Model.Units.Effects;

/// <summary>
/// Represents an effect that lets the card deal X damage to each of your units in its location. Used for Threats.
/// </summary>
internal class DealDamageToUnitsInCurrentLocationEffect
	: EffectBase,
	  IOnPlayEffect,
	  IPredictAffectedCardsOnPlay
{
	/// <summary>
	/// The amount of damage to deal to each of your units in the location.
	/// </summary>
	public int Amount { get; }

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="value"></param>
	/// <param name="amount"></param>
	public DealDamageToUnitsInCurrentLocationEffect(double value, int amount) : base(value)
	{
		Amount = amount;
	}

	#region EffectBase Members

	/// <inheritdoc />
	public override string GetDescription(EffectContext context)
	{
		return $"{Amount} damage to your units here";
	}

	/// <inheritdoc />
	public override IEffectCore ToEffectCore(EffectContext context)
	{
		return new DealDamageToUnitsInCurrentLocationEffectCore(Amount);
	}

	#endregion

	#region IOnPlayEffect Members

	/// <inheritdoc />
	public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider)
	{
		// The residents are read once from the state before any damage, so the loop walks this
		// fixed array even as state is replaced.
		ImmutableArray<Card> residentCards = serviceProvider.GetRequiredService<IBoardService>()
			.GetResidentCards(state, card.BoardPosition);
		foreach (Card residentCard in residentCards)
		{
			// The playing card can be listed among the residents of its own position, so it is
			// skipped to keep it from damaging itself.
			if (residentCard == card)
			{
				continue;
			}

			if (residentCard.CardType == CardType.Unit && residentCard.IsOwnedByPlayer)
			{
				// DamageUnit returns a tuple whose first item is the new state, and reassigning it
				// makes each hit build on the previous ones.
				state = serviceProvider.GetRequiredService<IUnitService>()
					.DamageUnit(state, residentCard, Amount, card)
					.Item1;
			}
		}

		return state;
	}

	#endregion

	#region IPredictAffectedCardsOnPlay Members

	ImmutableArray<Card> IPredictAffectedCardsOnPlay.PredictAffectedCardsOnPlay(GameState state, Card card, IServiceProvider serviceProvider)
	{
		IBoardService boardService = serviceProvider.GetRequiredService<IBoardService>();
		// The list is created only on the first match, so a position with no qualifying units
		// returns the empty array without allocating.
		List<Card>? cards = null;
		ImmutableArray<Card> residentCards = boardService.GetResidentCards(state, card.BoardPosition);
		foreach (Card residentCard in residentCards)
		{
			if (residentCard == card)
			{
				continue;
			}

			// This is the same unit-and-player-owned filter as OnPlay, so the prediction matches
			// the cards OnPlay would damage for the same state.
			if (residentCard.CardType == CardType.Unit && residentCard.IsOwnedByPlayer)
			{
				cards ??= [];
				cards.Add(residentCard);
			}
		}

		return cards == null ? ImmutableArray<Card>.Empty : cards.ToImmutableArray();
	}

	#endregion
}
