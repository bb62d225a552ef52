/*
 * Produces new cards: the opening card with its starting characters, batches of planning cards,
 * demo planning cards built in triples, and threat cards. Each public Get...Task method does its
 * random-driven synthesis synchronously. It threads the immutable random value and card type
 * sequence through every draw and returns their advanced values with a task, so callers must feed
 * those values into the next call. The task holds the slower work. When the state is enriched, it
 * asks the enrichment client for names, flavour text, effect enrichment and images. For planning
 * and threat cards it then strips basic card property modifier effects.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Characters;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Thronedream.Utility;
using Telmetra.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Cards.Generation
{
    class CardGenerationService : ICardGenerationService
    {
        private readonly IGameParameters GameParameters;
        private readonly ICardService CardService;
        private readonly ICardSynthesisService CardSynthesisService;
        private readonly IContextService ContextService;
        private readonly IEffectService EffectService;
        private readonly IProgressionService ProgressionService;
        private readonly IThreatService ThreatService;
        private readonly IEnrichmentClient EnrichmentClient;
        private readonly IStoryCharacterService StoryCharacterService;
        private readonly IZoneChangingService ZoneChangingService;
        private readonly IResourceService ResourceService;
        private readonly PivotalTurnsIdentifier PivotalTurnsIdentifier;

        public CardGenerationService(
            IGameParameters gameParameters,
            ICardService cardService,
            ICardSynthesisService cardSynthesisService,
            IContextService contextService,
            IEffectService effectService,
            IProgressionService progressionService,
            IThreatService threatService,
            IEnrichmentClient enrichmentClient,
            IStoryCharacterService storyCharacterService,
            IZoneChangingService zoneChangingService,
            IResourceService resourceService,
            PivotalTurnsIdentifier pivotalTurnsIdentifier)
        {
            GameParameters = gameParameters;
            CardService = cardService;
            CardSynthesisService = cardSynthesisService;
            ContextService = contextService;
            EffectService = effectService;
            ProgressionService = progressionService;
            ThreatService = threatService;
            EnrichmentClient = enrichmentClient;
            StoryCharacterService = storyCharacterService;
            ZoneChangingService = zoneChangingService;
            ResourceService = resourceService;
            PivotalTurnsIdentifier = pivotalTurnsIdentifier;
        }

        /// <summary>
        /// Synthesizes the opening card at once and returns the advanced random value. The returned
        /// task only enriches that card, and resolves to the unchanged card with no characters when
        /// the state is not enriched.
        /// </summary>
        public (Task<(Card Card, ImmutableArray<StoryCharacter> InitialCharacters)>, ImmutableRandom Random)
            GetGenerateInitialPositionTask(
                GameState state,
                ImmutableRandom random,
                bool allowCachedResponse)
        {
            var (initialCardBeforeEnrich, newRandom) = CardSynthesisService.SynthesizeInitialCardInPlay(random);
            random = newRandom;

            var enrichTask = GetEnrichInitialPositionTask(
                state,
                initialCardBeforeEnrich,
                allowCachedResponse);

            return (enrichTask, random);
        }

        /// <summary>
        /// Draws GameParameters.NumPlanningCards cards within the value range the progression
        /// service gives for this state, using the draft plan as the starting card type sequence.
        /// </summary>
        public (Task<ImmutableArray<Card>>, ImmutableRandom, CardTypeSequence) GetGeneratePlanningCardsTask(
            GameState state,
            ImmutableRandom random,
            CardTypeSequence draftPlan,
            bool allowCachedResponse)
        {
            (var minCardValue, var maxCardValue) = ProgressionService.GetCardValueRange(state);

            var (task, randomOut, sequenceOut) = GetGenerateCardsTask(
                state,
                random,
                draftPlan,
                GameParameters.NumPlanningCards,
                minCardValue,
                maxCardValue,
                allowCachedResponse);

            return (task, randomOut, sequenceOut);
        }

        /// <summary>
        /// Builds numCards cards one at a time by rejection: a synthesized card is kept only if it
        /// is not too similar to any card already kept in this call. Rejected attempts still
        /// advance the random value and the type sequence, and those advanced values are what is
        /// returned. With numCards zero, the task finalizes an empty array.
        /// </summary>
        public (Task<ImmutableArray<Card>>, ImmutableRandom, CardTypeSequence) GetGenerateCardsTask(
            GameState state,
            ImmutableRandom random,
            CardTypeSequence sequence,
            int numCards,
            double minCardValue,
            double maxCardValue,
            bool allowCachedResponse)
        {
            var finalCardsBeforeEnrich = new List<Card>();
            for (int i = 0; i < numCards; i++)
            {
                Card card;
                // Similarity is checked only among the cards of this batch, not against cards
                // already in the state.
                do
                {
                    (card, random, sequence) = CardSynthesisService.SynthesizePlanningCard(
                        state,
                        random,
                        sequence,
                        minCardValue,
                        maxCardValue);
                }
                while (finalCardsBeforeEnrich.Any(existingCard => AreTooSimilar(existingCard, card)));

                finalCardsBeforeEnrich.Add(card);
            }

            // The finalize task starts here and is not awaited; when the state is not enriched it
            // reaches no await and completes synchronously.
            var generateTask = FinalizePlanningCards(
                state,
                finalCardsBeforeEnrich.ToImmutableArray(),
                allowCachedResponse);

            return (generateTask, random, sequence);
        }

        /// <summary>
        /// Generates planning cards in triples, simulating a growing domain and growing resource
        /// generation from one triple to the next.
        /// </summary>
        public async Task<ImmutableArray<Card>> GenerateDemoPlanningCards(
            GameState state,
            int numTriples,
            bool allowCachedResponse)
        {
            // Works on local copies of the state's random value and sequence; their final values
            // are neither written back nor returned.
            var random = state.Random;
            var sequence = state.PlanningCardTypeSequence;

            // Measured once, on the unmodified state, as the baseline that each triple's donated
            // amount is taken from.
            var (currentResourceGeneration, _) = ResourceService.CalculateResourceGeneration(state);
            double resourceGenerationTotal = GameParameters.InitialResourceGenerationAmount;
            // Spreads the target generation from InitialResourceGenerationAmount toward 18 across
            // the triples. With an initial amount of 6 and 4 triples the step is 3, giving targets
            // 6, 9, 12 and 15, because the step is added after each use. With zero triples this
            // double division gives infinity, but the loop never runs and the result is empty.
            var resourceGenerationPerTriple = (18d - GameParameters.InitialResourceGenerationAmount) / numTriples;

            // Pretend we have more cards in the domain than we really do to avoid drawing assets when
            // the player doesn't have many cards in the domain.

            var modifiedState = state.WithDifficulty(2);

            var tasks = new List<Task<ImmutableArray<Card>>>();
            for (int i = 0; i < numTriples; i++)
            {
                // The target domain size rises linearly from 1 toward WinGameThreshold, and the
                // player's owned Location cards in the Domain zone are subtracted so the modifier
                // is the gap. With WinGameThreshold 10 and 4 triples the targets are 1,
                // round(2.8)=3, round(4.6)=5 and round(6.4)=6. Dividing by numTriples + 1 keeps
                // the fraction below 1, and Math.Round sends halves to even.
                int domainModifier = (int)Math.Round((i / (numTriples + 1.0)) * (GameParameters.WinGameThreshold - 1) + 1)
                    - modifiedState.CardList.Count(c => c.CardType == CardType.Location && c.IsOwnedByPlayer && c.Zone == CardZone.Domain);
                // Each triple applies its own modifier to modifiedState afresh, so modifiers do
                // not pile up across iterations.
                GameState tmpState = modifiedState.WithPlayerDomainSizeModifier(domainModifier);

                // Pretend we need more resource generation than we really do to avoid drawing threat cards
                // when the player doesn't need much resource generation
                var donatedGenerationValue = resourceGenerationTotal - currentResourceGeneration.ConvertedTotal;
                // The target minus the real converted total, rounded to an int; it turns negative
                // when real generation already exceeds the target, e.g. a target of 9 against a
                // real 11 gives -2.
                tmpState = tmpState.WithResourceGenerationConvertedTotalModifier((int)Math.Round(donatedGenerationValue));
                // Runs after both modifiers are applied, so the mid-game flag and the card value
                // range below come from the same adjusted state.
                tmpState = ProgressionService.CalculateSetIsInMidGame(tmpState);

                (var minCardValue, var maxCardValue) = ProgressionService.GetCardValueRange(tmpState);

                var (task, randomOut, sequenceOut) = GetGenerateCardsTask(
                    tmpState,
                    random,
                    sequence,
                    3,
                    minCardValue,
                    maxCardValue,
                    allowCachedResponse);

                // Carrying these forward makes each triple continue the previous triple's draws
                // instead of repeating them.
                random = randomOut;
                sequence = sequenceOut;
                tasks.Add(task);

                resourceGenerationTotal += resourceGenerationPerTriple;
            }

            // Every triple's task was started in the loop, so they run concurrently. Once WhenAll
            // completes, reading Result below does not block, and the output keeps triple order.
            // If any task faults, this await throws.
            await Task.WhenAll(tasks);

            return tasks.SelectMany(task => task.Result).ToImmutableArray();
        }

        /// <summary>
        /// Draws a card in the threat value range for the next turn and marks it pivotal when that
        /// turn is pivotal. It then places the card's initial threat positions and leaves
        /// enrichment and finalizing to the returned task.
        /// </summary>
        public (Task<ThreatCard>, ImmutableRandom, CardTypeSequence) GetGenerateThreatCardTask(
            GameState state,
            ImmutableRandom random,
            CardTypeSequence threatCardTypeSequence,
            bool allowCachedResponse)
        {
            // Checked for NumTurn + 1, the same turn number passed to synthesis below.
            var specialCondition = PivotalTurnsIdentifier.IsPivotalThreatTurn(state.NumTurn + 1);

            var (minThreatValue, maxThreatValue) = ThreatService.GetThreatValueRange(state);
            var (cardBeforeEnrich, newRandom, newSequence) = CardSynthesisService.SynthesizeThreatCard(
                state,
                random,
                threatCardTypeSequence,
                minThreatValue,
                maxThreatValue,
                state.NumTurn + 1);
            random = newRandom;
            threatCardTypeSequence = newSequence;

            if (specialCondition)
            {
                // Set before positions are calculated, so that calculation is given the pivotal
                // card.
                cardBeforeEnrich = cardBeforeEnrich.WithIsPivotal(true);
            }

            // The random value passes through synthesis and then this call; reordering the two
            // calls changes which draws each gets.
            var (initialPositions, newerRandom) = ThreatService.CalculateInitialPositionsOfThreatCardWhenPlayed(
                state,
                cardBeforeEnrich,
                random);
            random = newerRandom;
            cardBeforeEnrich = cardBeforeEnrich.WithInitialThreatPositions(initialPositions.ToImmutableArray());

            var finalizeCardTask = FinalizeThreatCard(
                state,
                cardBeforeEnrich,
                specialCondition,
                allowCachedResponse);

            return (finalizeCardTask, random, threatCardTypeSequence);
        }

        /// <summary>
        /// Repairs a planning card against the current state. It drops a dependency whose card is
        /// outside the Domain, Planning and Continuous zones, and drops a specific-character
        /// loyalty effect whose target is not in the Domain. A DependencyID below zero counts as
        /// none, and -1 is written when one is dropped.
        /// </summary>
        public Card FixPlanningCard(GameState state, Card card)
        {
            if (card.DependencyID >= 0)
            {
                var dependency = CardService.GetCard(state, card.DependencyID);
                if (dependency.Zone != CardZone.Domain
                    && dependency.Zone != CardZone.Planning
                    && dependency.Zone != CardZone.Continuous)
                {
                    // Dependency is not in the domain and it's not known what boost will come from it,
                    // so things may not work out with card generation.

                    card = card.WithDependencyID(-1);
                }
            }

            // Can't have a loyalty boost for a character that isn't in the domain

            var charLoyaltyBooster = card.Effects.OfType<OnPlaySpecificCharacterGetsLoyaltyModifierEffect>().FirstOrDefault();
            // Only the first effect of this type is checked and removed; any further ones stay.
            if (charLoyaltyBooster != null && CardService.GetCard(state, charLoyaltyBooster.SpecificCardID).Zone != CardZone.Domain)
            {
                card = card.WithEffects(card.Effects.Remove(charLoyaltyBooster));
            }

            return card;
        }

        /// <summary>
        /// Enrichment runs before stripping, because the EffectIndex values returned by enrichment
        /// index into the card's unstripped effect list.
        /// </summary>
        private async Task<ImmutableArray<Card>> FinalizePlanningCards(
            GameState state,
            ImmutableArray<Card> cards,
            bool allowCachedResponse)
        {
            if (state.IsEnriched)
            {
                cards = await EnrichPlanningCards(state, cards, allowCachedResponse);
            }

            var finalCards = new List<Card>();
            for (int i = 0; i < cards.Length; i++)
            {
                var card = cards[i];

                card = card.WithEffects(card.Effects.RemoveAll(effect => effect is IBasicCardPropertyModifierEffect));

                finalCards.Add(card);
            }

            return finalCards.ToImmutableArray();
        }

        private async Task<ThreatCard> FinalizeThreatCard(
            GameState state,
            Card card,
            bool isPivotal,
            bool allowCachedResponse)
        {
            ThreatCard threatCard;

            if (state.IsEnriched)
            {
                threatCard = await EnrichThreatCard(state, card, isPivotal, allowCachedResponse);
            }
            else
            {
                threatCard = new ThreatCard(card, ImmutableArray<IVisibleStoryElement>.Empty);
            }

            card = threatCard.Card;

            card = card.WithEffects(card.Effects.RemoveAll(effect => effect is IBasicCardPropertyModifierEffect));

            threatCard = threatCard.WithCard(card);

            return threatCard;
        }

        /// <summary>
        /// Both checks must hold: two cards needing different resources are never too similar,
        /// however alike their effects.
        /// </summary>
        private bool AreTooSimilar(Card x, Card y)
        {
            return x.Cost.RequiresSameResources(y.Cost) && EffectService.AreSimilar(x.Effects, y.Effects);
        }

        private async Task<(Card Card, ImmutableArray<StoryCharacter> InitialCharacters)> GetEnrichInitialPositionTask(
            GameState state,
            Card card,
            bool allowCachedResponse)
        {
            if (!state.IsEnriched)
            {
                return (card, ImmutableArray<StoryCharacter>.Empty);
            }

            var gameStateCore = ContextService.GetGameStateCore(state);
            var cardCore = ContextService.GetCardCore(state, card, includeSynthesisContext: true);

            var enriched = await EnrichmentClient.EnrichInitialPositionAsync(
                state.GetSessionTurn(),
                gameStateCore,
                cardCore,
                state.Act.TransitionText,
                allowCachedResponse);

            // Index 0 holds the card's image and index i + 1 holds character i's image; the
            // lookups below rely on this layout.
            var downloadImageTasks = new List<Task<string>>
            {
                EnrichmentClient.DownloadImageAsync(enriched.InitialCard.ImageUrl)
            };

            downloadImageTasks.AddRange(
                enriched.InitialCharacters.Select(c => EnrichmentClient.DownloadImageAsync(c.ImageURL)));

            await Task.WhenAll(downloadImageTasks);

            card = card
                .WithName(enriched.InitialCard.Name)
                .WithFlavourText(enriched.InitialCard.FlavourText);

            var imageId = await downloadImageTasks[0];

            card = card.WithImageID(imageId);

            var initialCharacters = enriched.InitialCharacters
                .Select((c, i) => new StoryCharacter(c.Name, c.Description, downloadImageTasks[i + 1].Result, 0.5))
                .ToImmutableArray();

            return (card, initialCharacters);
        }

        private async Task<ThreatCard> EnrichThreatCard(
            GameState state,
            Card card,
            bool isPivotal,
            bool allowCachedResponse)
        {
            var gameStateCore = ContextService.GetGameStateCore(state);
            var cardCore = ContextService.GetCardCore(state, card, includeSynthesisContext: true);

            var enrichedCard = await EnrichmentClient.EnrichThreatCardAsync(
                state.GetSessionTurn(),
                gameStateCore,
                cardCore,
                isPivotal,
                allowCachedResponse);

            card = card
                .WithName(enrichedCard.Card.Name)
                .WithFlavourText(enrichedCard.Card.FlavourText)
                .WithPrecipitatingEvent(string.IsNullOrEmpty(enrichedCard.Card.EventText)
                        ? enrichedCard.Card.FlavourText : enrichedCard.Card.EventText);

            // Each enrichment names an effect by index, and that effect must implement
            // IEffectThatNeedsAdditionalEnrichment or the cast throws. The card is rebuilt on each
            // pass, so later entries see earlier replacements.
            for (int i = 0; i < enrichedCard.Card.EnrichedEffects.Length; i++)
            {
                var effectEnrichment = enrichedCard.Card.EnrichedEffects[i];

                var effect = ((IEffectThatNeedsAdditionalEnrichment)card.Effects[effectEnrichment.EffectIndex])
                    .WithAdditionalEnrichment(effectEnrichment.Enrichment);

                card = card.WithEffects(card.Effects.Replace(card.Effects[effectEnrichment.EffectIndex], effect));
            }

            var imageTask = EnrichmentClient.DownloadImageAsync(enrichedCard.Card.ImageUrl);
            var newCharactersTask = StoryCharacterService.ToStoryCharactersAsync(enrichedCard.NewCharacters);

            await Task.WhenAll(imageTask, newCharactersTask);

            var imageId = await imageTask;
            card = card.WithImageID(imageId);

            var newCharacters = await newCharactersTask;
            // Each instigating character is resolved against the state and the newly created
            // characters; those resolving to null are dropped.
            var instigatingCharacters = enrichedCard.InstigatingCharacters
                                                    .Select(c => StoryCharacterService.GetVisibleStoryCharacter(state, c, newCharacters))
                                                    .Where(c => c != null)
                                                    .ToImmutableArray();

            return new ThreatCard(card, instigatingCharacters);
        }

        /// <summary>
        /// Sends all cards in one batched request, and enriched.Cards is matched to cards by
        /// position. Image downloads start inside the loop and are awaited afterwards, so they
        /// overlap.
        /// </summary>
        private async Task<ImmutableArray<Card>> EnrichPlanningCards(
            GameState state,
            ImmutableArray<Card> cards,
            bool allowCachedResponse)
        {
            var gameStateCore = ContextService.GetGameStateCore(state);
            var cardCores = cards
                .Select(card => ContextService.GetCardCore(state, card, includeSynthesisContext: true))
                .ToImmutableArray();

            var enriched = await EnrichmentClient.EnrichPlanningCardsAsync(
                state.GetSessionTurn(),
                gameStateCore,
                cardCores,
                allowCachedResponse);

            var imageDownloadTasks = new List<Task<string>>();
            var finalCards = new List<Card>();

            for (int i = 0; i < cards.Length; i++)
            {
                var card = cards[i];
                var enrichedCard = enriched.Cards[i];

                card = card.WithName(enriched.Cards[i].Name)
                           .WithFlavourText(enrichedCard.FlavourText);

                for (int j = 0; j < enrichedCard.EnrichedEffects.Length; j++)
                {
                    var effectEnrichment = enrichedCard.EnrichedEffects[j];

                    var effect = ((IEffectThatNeedsAdditionalEnrichment)card.Effects[effectEnrichment.EffectIndex])
                        .WithAdditionalEnrichment(effectEnrichment.Enrichment);

                    card = card.WithEffects(card.Effects.Replace(card.Effects[effectEnrichment.EffectIndex], effect));
                }

                var imageDownloadTask = EnrichmentClient.DownloadImageAsync(enrichedCard.ImageUrl);
                imageDownloadTasks.Add(imageDownloadTask);

                finalCards.Add(card);
            }

            // Awaited in start order; index i in the task list and in finalCards refer to the same
            // card.
            for (int i = 0; i < imageDownloadTasks.Count; i++)
            {
                var imageId = await imageDownloadTasks[i];
                finalCards[i] = finalCards[i].WithImageID(imageId);
            }

            return finalCards.ToImmutableArray();
        }
    }
}
