/*
 * Gathers the cards related to a given card into a set, so duplicates collapse. Sources are its
 * dependency, the cards named by its own related-cards effects, and every card in CardList or
 * DraftedCards that depends on it or has an effect reporting a relation to it. The card itself is
 * then filtered out, as is a Location and LocalCondition pair sharing one board position. A
 * dependency counts only for a card in the Planning or Draft zone.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards.Generation;
using Telmetra.Thronedream.Model.Characters;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Cards
{
    /// <summary>
    /// Identifies the cards related to the given card: its dependency, the cards named by its
    /// related-cards effects, and the cards that depend on it or whose effects relate to it.
    /// </summary>
    class RelatedCardsIdentifier : IRelatedCardsIdentifier
    {
        /// <summary>
        /// Passed through to each related-cards effect's GetRelatedCards and IsRelatedTo calls.
        /// </summary>
        private readonly IServiceProvider ServiceProvider;

        private readonly ICardService CardService;
        private readonly IEffectService EffectService;

        public RelatedCardsIdentifier(
            IServiceProvider serviceProvider,
            ICardService cardService,
            IEffectService effectService)
        {
            ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            CardService = cardService ?? throw new ArgumentNullException(nameof(cardService));
            EffectService = effectService ?? throw new ArgumentNullException(nameof(effectService));
        }

        public ImmutableArray<Card> GetCardsRelatedTo(GameState state, Card card)
        {
            // A set, so a card reached through several sources or several effects appears once.
            var relatedCards = new HashSet<Card>();

            if (IsDependencyValid(card))
            {
                relatedCards.Add(CardService.GetCard(state, card.DependencyID));
            }

            var activeOutgoingRelatedCardsEffects = EffectService.GetEffects<IRelatedCardsEffect>(state, card, false);
            for (int i = 0; i < activeOutgoingRelatedCardsEffects.Length; i++)
            {
                var relatedCardsFromEffect = activeOutgoingRelatedCardsEffects[i].GetRelatedCards(state, card, ServiceProvider);
                for (int j = 0; j < relatedCardsFromEffect.Count; j++)
                {
                    relatedCards.Add(relatedCardsFromEffect[j]);
                }
            }

            // CardList and DraftedCards are scanned with the same test, so a drafted card can be
            // returned as well.
            for (int i = 0; i < state.CardList.Count; i++)
            {
                var existingCard = state.CardList[i];

                // Effects are only checked for cards not already added as dependents; either way a
                // card is added at most once.
                if (IsDependencyValid(existingCard) && existingCard.DependencyID == card.ID)
                {
                    relatedCards.Add(existingCard);
                }
                else
                {
                    var activeIncomingRelatedCardsEffects = EffectService.GetEffects<IRelatedCardsEffect>(state, existingCard, false);
                    for (int j = 0; j < activeIncomingRelatedCardsEffects.Length; j++)
                    {
                        // Several matching effects on one card add it repeatedly; the set
                        // collapses these.
                        if (activeIncomingRelatedCardsEffects[j].IsRelatedTo(state, existingCard, card, ServiceProvider))
                        {
                            relatedCards.Add(existingCard);
                        }
                    }
                }
            }

            // Same logic as above for the drafted cards.

            for (int i = 0; i < state.DraftedCards.Count; i++)
            {
                var existingCard = state.DraftedCards[i];

                if (IsDependencyValid(existingCard) && existingCard.DependencyID == card.ID)
                {
                    relatedCards.Add(existingCard);
                }
                else
                {
                    var activeIncomingRelatedCardsEffects = EffectService.GetEffects<IRelatedCardsEffect>(state, existingCard, false);
                    for (int j = 0; j < activeIncomingRelatedCardsEffects.Length; j++)
                    {
                        if (activeIncomingRelatedCardsEffects[j].IsRelatedTo(state, existingCard, card, ServiceProvider))
                        {
                            relatedCards.Add(existingCard);
                        }
                    }
                }
            }

            // Skip the card itself, and an asset card paired with an ending card in the same board position.

            var relatedCardList = new List<Card>();
            // HashSet enumeration order is unspecified, so the order of the returned cards is not
            // fixed.
            foreach (var relatedCard in relatedCards)
            {
                if (relatedCard == card)
                {
                    continue;
                }

                // The check runs both ways: a Location drops a LocalCondition at its board
                // position, and a LocalCondition drops a Location at its own.
                if ((card.CardType == CardType.Location && relatedCard.CardType == CardType.LocalCondition)
                    || (card.CardType == CardType.LocalCondition && relatedCard.CardType == CardType.Location))
                {
                    if (card.BoardPosition == relatedCard.BoardPosition)
                    {
                        continue;
                    }
                }

                relatedCardList.Add(relatedCard);
            }

            return relatedCardList.ToImmutableArray();
        }

        /// <summary>
        /// A dependency counts only when DependencyID is zero or above and the card is in the
        /// Planning or Draft zone.
        /// </summary>
        private static bool IsDependencyValid(Card card)
        {
            return card.DependencyID >= 0
                && (card.Zone == CardZone.Planning || card.Zone == CardZone.Draft);
        }
    }
}
