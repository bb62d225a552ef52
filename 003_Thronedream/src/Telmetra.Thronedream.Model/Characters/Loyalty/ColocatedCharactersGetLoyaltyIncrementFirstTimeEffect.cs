/*
 * Implements the Appealing/Corrupting effect, which gives each character it meets on the board a
 * one-time loyalty change: -1 when the carrier is a unit and +1 for any other carrier type. The
 * IDs of characters already changed are kept inside the effect. Each time that set grows, a new
 * instance holding the larger set replaces this one on the card, and the card is written back to
 * the state. OnPlay and OnCardMoved sweep the other characters at the carrier's position, while
 * OnOtherCardMoved handles a single moving character. All three skip IDs already in EffectedCards.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Immutable;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Characters.Loyalty;

public class ColocatedCharactersGetLoyaltyIncrementFirstTimeEffect : EffectBase, IOnCardMovedEffect, IDefiningCharacteristicEffect, IMutuallyExclusiveLoyaltyEffect, IOnPlayEffect, IRelatedCardsEffect
{
	/// <summary>
	/// IDs of characters that have already received this effect's loyalty change. The set is never
	/// mutated in place; growing it means building a new effect instance.
	/// </summary>
	public readonly ImmutableHashSet<int> EffectedCards = ImmutableHashSet<int>.Empty;
	public ColocatedCharactersGetLoyaltyIncrementFirstTimeEffect(
		double value) : base(value)
	{
	}

	/// <summary>
	/// Lets JSON reading restore the already-affected set, so those characters are not changed a
	/// second time.
	/// </summary>
	[Newtonsoft.Json.JsonConstructor]
	private ColocatedCharactersGetLoyaltyIncrementFirstTimeEffect(
		double value, 
		ImmutableHashSet<int> effectedCards
		) : this(value)
	{
		EffectedCards = effectedCards;
	}

	public override string GetDescription(EffectContext context)
	{
		// Units carry the negative form and are named Corrupting; every other card type shows
		// Appealing, matching GetLoyaltyChangeAmount.
		if (context.Card.CardType == CardType.Unit)
			return "Corrupting";
		return "Appealing";
	}

	private static readonly List<string> _PlayerExplanations_Location = new()
	{
		"<title>Appealing</title> - When a character enters this location for the first time, they get +1 <loyalty>"
	};
	private static readonly List<string> _PlayerExplanations_LocalCondition = new()
	{
		"<title>Appealing</title> - When a character enters this card's location for the first time, they get +1 <loyalty>"
	};
	private static readonly List<string> _PlayerExplanations_Character = new()
	{
		"<title>Appealing</title> - When a character meets this character for the first time, that character gets +1 <loyalty>"
	};
	private static readonly List<string> _PlayerExplanations_ThreatUnit = new()
	{
		"<title>Corrupting</title> - When a character enters this unit's location for the first time, they get -1 <loyalty>"
	};
	public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
	{
		// Only these four card types have explanation texts, and any other type throws
		// NotImplementedException.
		switch (context.Card.CardType)
		{
			case CardType.Location:
				return _PlayerExplanations_Location;
			case CardType.LocalCondition:
				return _PlayerExplanations_LocalCondition;
			case CardType.Character:
				return _PlayerExplanations_Character;
			case CardType.Unit:
				return _PlayerExplanations_ThreatUnit;
		}
		throw new NotImplementedException();
	}

	public override IEffectCore ToEffectCore(EffectContext context)
	{
		return new Core.Effects.ColocatedCharactersGetLoyaltyIncrementFirstTimeEffectCore();
	}

	public (GameState, Card, IOnCardMovedEffect) OnCardMoved(GameState state, Card card, BoardPos prevPosition, IServiceProvider serviceProvider)
	{
		var (newState, newCard, effect) = ApplyToAllOtherCharactersAtLocation(state, card, serviceProvider);
		return (newState, newCard, effect);
	}

	public (GameState, Card, Card, IOnCardMovedEffect) OnOtherCardMoved(GameState state, Card card, Card otherCard, BoardPos prevPosition, IServiceProvider serviceProvider)
	{
		var cardService = serviceProvider.GetRequiredService<ICardService>();
		var characterService = serviceProvider.GetRequiredService<ICharacterService>();
		var effectService = serviceProvider.GetRequiredService<IEffectService>();
		var newEffect = this as IOnCardMovedEffect;
		// A non-character, or a character already in EffectedCards, leaves the state untouched and
		// this same effect is returned.
		if (otherCard.CardType == CardType.Character && !EffectedCards.Contains(otherCard.ID))
		{
			(state, otherCard) = characterService.ModifyLoyalty(state, otherCard, 
				GetLoyaltyChangeAmount(card));
			// fetch card since ModifyLoyalty may have modified it, and we don't
			// want our changes to be discarded when we call UpdateCard() later.
			card = cardService.GetCard(state, card.ID);
			// The enlarged set goes into a new instance, which ReplaceEffect swaps in for this one
			// before the card is stored back into the state.
			var effectedCards = EffectedCards.Add(otherCard.ID);
			newEffect = new ColocatedCharactersGetLoyaltyIncrementFirstTimeEffect(Value, effectedCards);
			card = effectService.ReplaceEffect(card, this, newEffect);
			state = cardService.Update(state, card);
		}
		return (state, card, otherCard, newEffect);
	}

	public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider)
	{
		(state, _, _) = ApplyToAllOtherCharactersAtLocation(state, card, serviceProvider);
		return state;
	}

	private (GameState, Card, ColocatedCharactersGetLoyaltyIncrementFirstTimeEffect) ApplyToAllOtherCharactersAtLocation(
		GameState state, Card card, IServiceProvider serviceProvider)
	{
		var cardService = serviceProvider.GetRequiredService<ICardService>();
		var boardService = serviceProvider.GetRequiredService<IBoardService>();
		var characterService = serviceProvider.GetRequiredService<ICharacterService>();
		var effectService = serviceProvider.GetRequiredService<IEffectService>();
		var effectedCards = EffectedCards;
		// Go through the other characters at the same location as this one
		var cards = boardService.GetCardsAt(state, card.BoardPosition);
		foreach (var otherCard in cards)
		{
			// The carrier itself is skipped. For example, with characters A and B at the position
			// and only A in EffectedCards, only B changes and the set becomes {A, B}.
			if (otherCard != card && otherCard.CardType == CardType.Character &&
				!effectedCards.Contains(otherCard.ID))
			{
				(state, _) = characterService.ModifyLoyalty(state, otherCard,
					GetLoyaltyChangeAmount(card));
				effectedCards = effectedCards.Add(otherCard.ID);
			}
		}
		card = cardService.GetCard(state, card.ID); // so that we won't have our changes overwritten later
		var newEffect = this;
		// This is a reference comparison. ImmutableHashSet.Add returns a new instance only when it
		// adds an ID, so when no character was changed, nothing is replaced or written back.
		if (EffectedCards != effectedCards)
		{
			newEffect = new ColocatedCharactersGetLoyaltyIncrementFirstTimeEffect(Value, effectedCards);
			card = effectService.ReplaceEffect(card, this, newEffect);
			state = cardService.Update(state, card);
		}
		return (state, card, newEffect);
	}

	public int GetLoyaltyChangeAmount(Card card)
	{
		// A unit carrier lowers loyalty by one, and any other card type raises it by one.
		if (card.CardType == Core.CardType.Unit)
			return -1;
		else
			return +1;
	}

	IReadOnlyList<Card> IRelatedCardsEffect.GetRelatedCards(GameState state, Card card, IServiceProvider serviceProvider)
	{
		// A card off the board has no related cards.
		if (card.Zone != CardZone.Board)
			return ImmutableArray<Card>.Empty;
		var zoneService = serviceProvider.GetRequiredService<IZoneService>();
		List<Card>? otherCharacters = null;
		// Collects the player's board characters not yet in EffectedCards, whatever their
		// position. The list is created only when the first such character turns up; otherwise an
		// empty array is returned.
		var playedCharacters = zoneService.GetCards(state, CardType.Character, CardZone.Board, CardOwnershipQuery.Player);
		foreach (var other in playedCharacters)
		{
			if (!EffectedCards.Contains(other.ID))
			{
				if (otherCharacters is null)
				{
					otherCharacters = new List<Card>();
				}
				otherCharacters.Add(other);
			}
		}
		if (otherCharacters is not null)
		{
			return otherCharacters;
		}
		return ImmutableArray<Card>.Empty;
	}

	bool IRelatedCardsEffect.IsRelatedTo(GameState state, Card card, Card targetCard, IServiceProvider serviceProvider)
	{
		return false;
	}
}
