/*
 * Read-only queries over a GameState that collect cards by zone, type and ownership. Each query
 * walks either the hand's ID list or the whole CardList and returns a fresh immutable array,
 * leaving the state itself unchanged.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Zones
{
    internal class ZoneService : IZoneService
    {
        public ImmutableArray<Card> GetCardsInHand(GameState state)
        {
            // The result keeps the hand's order, and each hand entry is an ID used as the index
            // into CardList.
            var cards = new Card[state.Hand.Count];
            for (int i = 0; i < state.Hand.Count; i++)
            {
                cards[i] = state.CardList[state.Hand[i]];
            }
            return cards.ToImmutableArray();
        }

        public Card? GetCardInCasting(GameState state)
        {
            // -1 is the marker for an empty casting zone.
            if (state.CastingCardID == -1) return null;
            return state.CardList[state.CastingCardID];
        }

        public bool IsInPlay(Card card)
        {
            // Only Board and Condition count as in play, so Hand, Casting, Deck and OutOfPlay
            // cards do not.
            return card.Zone == CardZone.Board ||
                card.Zone == CardZone.Condition;
        }

        public ImmutableArray<Card> GetCardsInPlay(GameState state, CardOwnershipQuery ownershipQuery)
        {
            var cards = new System.Collections.Generic.List<Card>();
            for (int i = 0; i < state.CardList.Count; i++)
            {
                var card = state.CardList[i];
                // This uses the same in-play rule as IsInPlay, then leaves the ownership filter to
                // Card.Matches.
                if ((card.Zone == CardZone.Board || card.Zone == CardZone.Condition))
                {
                    if (card.Matches(ownershipQuery))
                    {
                        cards.Add(card);
                    }
                }
            }
            return cards.ToImmutableArray();
        }

        public ImmutableArray<Card> GetCardsInPlayAndHand(GameState state)
        {
            var cards = new System.Collections.Generic.List<Card>();
            for (int i = 0; i < state.CardList.Count; i++)
            {
                var card = state.CardList[i];
                // Unlike GetCardsInPlay, hand cards are included and no ownership filter applies.
                if (card.Zone == CardZone.Board || card.Zone == CardZone.Condition || card.Zone == CardZone.Hand)
                {
                    cards.Add(card);
                }
            }
            return cards.ToImmutableArray();
        }

        public ImmutableArray<Card> GetCards(GameState state, CardType cardType, CardZone zone, CardOwnershipQuery query)
        {
            var cards = new System.Collections.Generic.List<Card>();
            for (int i = 0; i < state.CardList.Count; i++)
            {
                var card = state.CardList[i];
                if (card.CardType == cardType && card.Zone == zone)
                {
                    // If we want either, or we match our query...
                    if (query is CardOwnershipQuery.Both ||
                        query is CardOwnershipQuery.Player && card.IsOwnedByPlayer ||
                        query is CardOwnershipQuery.Threat && !card.IsOwnedByPlayer)
                    {
                        cards.Add(card);
                    }
                }
            }
            return cards.ToImmutableArray();
        }
    }
}
