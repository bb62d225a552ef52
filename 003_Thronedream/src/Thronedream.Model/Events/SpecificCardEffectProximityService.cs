/*
 * Collects the cards at the board positions of cards targeted by the given specific-card effects.
 * Targeted cards that are missing or off the board are skipped, and their positions are
 * deduplicated in a set. Every card BoardService reports at each remaining position is then
 * gathered into one array.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Zones.Board;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Events
{
    internal class SpecificCardEffectProximityService : ISpecificCardEffectProximityService
    {
        private readonly ICardService CardService;
        private readonly IBoardService BoardService;

        public SpecificCardEffectProximityService(ICardService cardService, IBoardService boardService)
        {
            this.CardService = cardService;
            this.BoardService = boardService;
        }

        public ImmutableArray<Card> GetNearbyCards(GameState state, IReadOnlyList<ISpecificCardEffect> specificCardEffects)
        {
            // The set is created only when the first on-board card is found, so effects with no
            // board cards allocate nothing and return the empty array.
            HashSet<BoardPos>? cardPositions = null;  // Avoid allocations if we can
            foreach (var specificCardEffect in specificCardEffects)
            {
                var card = CardService.GetCard(state, specificCardEffect.SpecificCardID);
                if (card == null || card.Zone != CardZone.Board)
                {
                    continue;
                }

                if (cardPositions == null)
                {
                    cardPositions = new HashSet<BoardPos>();
                }

                // The set makes two effects targeting cards at the same position contribute that
                // position's cards once.
                cardPositions.Add(card.BoardPosition);
            }

            if (cardPositions == null || cardPositions.Count == 0)
            {
                return ImmutableArray<Card>.Empty;
            }

            var positionCards = new List<Card>();
            // HashSet order is unspecified, so the result order does not follow the order of the
            // effects.
            foreach (var position in cardPositions)
            {
                var cardsAtPosition = BoardService.GetCardsAt(state, position);
                for (int i = 0; i < cardsAtPosition.Length; i++)
                {
                    positionCards.Add(cardsAtPosition[i]);
                }
            }

            return positionCards.ToImmutableArray();
        }
    }
}
