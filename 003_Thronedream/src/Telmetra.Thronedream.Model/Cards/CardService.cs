/*
 * Keeps cards in GameState.CardList, where a card's ID is also its index. Every change writes a
 * new card into that list and returns the new state.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Telmetra.Thronedream.Model.Cards
{
    internal class CardService : ICardService
    {
        public (GameState, Card) EnsureCardHasIdentifier(GameState state, Card card)
        {
            if (card.ID != -1)
            {
                return (state, card);
            }

            // The new ID is the current list length, so appending puts the card at that index:
            // with 5 cards, it gets ID 5.
            card = card.WithID(state.CardList.Count);
            return (state.WithCardList(state.CardList.Add(card)), card);
        }

        public Card GetCard(GameState state, int cardID)
        {
            return state.CardList[cardID];
        }

        public GameState Update(GameState state, Card card)
        {
            return state.WithCardList(state.CardList.SetItem(card.ID, card));
        }

        public (GameState, Card) GetUpdated(GameState state, Card card)
        {
            // Uses only the ID of the passed card and returns the state unchanged.
            return (state, state.CardList[card.ID]);
        }

        public (GameState, Card) ExertCard(GameState state, Card card)
        {
            card = card.WithIsExerted(true);
            state = Update(state, card);
            // The change record is built after the update, so its state already shows the card as
            // exerted.
            state = state.AddStateChange(new CardExertedStateChange(state, card.ID));
            return (state, card);
        }

        public (GameState, ImmutableArray<Card>) UnexertCards(GameState state, IReadOnlyList<Card> cards)
        {
            var unexerted = cards.Where(c => c.IsExerted).Select(c => c.WithIsExerted(false)).ToImmutableArray();
            foreach (var card in unexerted)
            {
                state = Update(state, card);
            }
            // Cards that were already unexerted are skipped, and no change record is added when
            // none changed.
            if (unexerted.Length > 0)
            {
                state = state.AddStateChange(new CardsUnexertedStateChange(state, unexerted.Select(c => c.ID).ToImmutableList()));
            }
            // Returns the list's current version of every passed card, changed or not, in input
            // order.
            return (state, cards.Select(c => state.CardList[c.ID]).ToImmutableArray());
        }
    }
}
