/*
 * Turns synthesized game events into finished events and applies a chosen outcome to the immutable
 * game state. GetGenerateEventTask asks the synthesizer for a raw event, then FinalizeEvent
 * rebuilds its two outcomes along one of three paths: full enrichment of both continuations,
 * enrichment of only the outcome card text, or no enrichment. The state's enrichment flag, its
 * narrative level and the event's pivotal flag choose the path. ApplyEventOutcome later records
 * history and story entries for one outcome and runs its effects in order. GetOutcomeConcept and
 * IsNegativeEvent only read an event, and methods that advance an ImmutableRandom hand the new
 * value back to the caller.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Immutable;

using System.Collections.Generic;
using System.Threading.Tasks;

using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Core.History;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Characters;
using Telmetra.Thronedream.Model.Story;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Utility;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Events
{
    /// <summary>
    /// Stateless apart from its injected services, so each call works only on the GameState and
    /// Event passed in and returns new values instead of mutating them.
    /// </summary>
    internal class EventService : IEventService
    {
        private readonly Logger Logger = Logger<EventService>.Instance;

        /// <summary>
        /// Handed to effects in GetOutcomeConcept and ApplyEventOutcome so each effect can resolve
        /// the services it needs itself.
        /// </summary>
        private readonly IServiceProvider ServiceProvider;

        private readonly IEventSynthesizer EventSynthesizer;
        private readonly IContextService ContextService;
        private readonly IEnrichmentClient EnrichmentClient;

        private readonly ICardService CardService;
        private readonly IStoryCharacterService StoryCharacterService;
        private readonly IZoneService ZoneService;

        public EventService(
            IServiceProvider serviceProvider,
            IEventSynthesizer eventSynthesizer,
            IContextService contextService, IEnrichmentClient enrichmentClient,
            ICardService cardService, IStoryCharacterService storyCharacterService, IZoneService zoneService)
        {
            this.ServiceProvider = serviceProvider;
            this.EventSynthesizer = eventSynthesizer;
            this.ContextService = contextService;
            this.EnrichmentClient = enrichmentClient;
            this.CardService = cardService;
            this.StoryCharacterService = storyCharacterService;
            this.ZoneService = zoneService;
        }

        /// <summary>
        /// Looks at the outcomes in order and returns the sign of the first one with a non-zero
        /// polarity. Only when every outcome has polarity 0, which FinalizeEvent sets for fully
        /// enriched events, does it fall back to summing the effect values of the first outcome.
        /// For example, effect values 3 and -5 sum to -2, so the event counts as negative.
        /// </summary>
        public bool IsNegativeEvent(Event @event)
        {
            // The polarity is defined when the outcome (statement) is defined in the template,
            // however ocasionally a combination of effects leads to a sum that has the opposite polarity.
            // As such, this check only uses the polarity if no amount can be determined.
            foreach (EventOutcome outcome in @event.Outcomes)
            {
                if (outcome.Polarity != 0)
                {
                    return (outcome.Polarity < 0);
                }
            }

            // A sum of exactly zero counts as not negative, because the test below is a strict
            // less-than.
            double amount = 0f;
            ImmutableArray<IEventEffect> effects = @event.Outcomes[0].Effects;
            foreach (IEventEffect effect in effects)
            {
                amount += effect.Value;
            }

            return (amount < 0f);
        }

        /// <summary>
        /// Synthesis runs synchronously, so the advanced random is available at once, while the
        /// finalizing work, which may call the enrichment service, is returned as an unawaited task
        /// for the caller to await.
        /// </summary>
        public (
            Task<Event> getGenerateEventTask,
            ImmutableRandom outputRandom
        ) GetGenerateEventTask(GameState state, ImmutableRandom random, bool allowCachedResponse)
        {
            (Event? @event, random) = this.EventSynthesizer.SynthesizeEvent(state, random);
            // The random returned is the one produced by synthesis, because FinalizeEvent does not
            // advance it.
            return (this.FinalizeEvent(state, @event, allowCachedResponse), random);
        }

        /// <summary>
        /// Gathers the related characters of every outcome into one array so the character service
        /// can add any that are not yet part of the state in a single pass.
        /// </summary>
        public GameState IncorporateNewCharacters(GameState state, Event @event)
        {
            ImmutableArray<IVisibleStoryElement> relatedStoryElements = [.. @event.Outcomes.SelectMany(o => o.RelatedCharacters)];
            return this.StoryCharacterService.IncorporateNewCharacters(state, relatedStoryElements);
        }

        /// <summary>
        /// Builds one label for an outcome by choosing one concept per effect and joining them, and
        /// picks the first concept code available. The random is derived from the state instead of
        /// being returned, so the same state and outcome always yield the same concept.
        /// </summary>
        public EventEffectConcept GetOutcomeConcept(GameState state, Event @event, EventOutcome outcome)
        {
            // Jumping by ten times the outcome's index gives each outcome of an event its own
            // random stream, so outcome 0 and outcome 1 do not pick the same concept indices.
            ImmutableRandom random = state.Random.Jump((ulong)(10 * @event.Outcomes.IndexOf(outcome)));
            string concept = "";
            List<EventEffectConcept> allConcepts = [];
            string? code = null;
            foreach (IEventEffect effect in outcome.Effects)
            {
                IReadOnlyList<EventEffectConcept> concepts = effect.GetPossibleConcepts(state, this.ServiceProvider);
                // Assumes every effect offers at least one concept; the chosen index lies between
                // zero and one less than the count.
                EventEffectConcept effectConcept = concepts[random.Next(concepts.Count, out random)];
                // Each new concept is put in front of the text built so far. For effects A, B and
                // C the label grows from "A" to "B - A" to "C - B - A", so the effects appear in
                // reverse order.
                if (concept.Length > 0)
                {
                    concept = $" - {concept}";
                }
                concept = $"{effectConcept.Concept}{concept}";
                // The code comes from the first effect, in effect order, whose chosen concept
                // carries one; later codes are ignored.
                code ??= effectConcept.Code;
                allConcepts.AddRange(concepts);
            }

            // Falls back to any possible concept of any effect, not only the chosen ones. It draws
            // at random and discards draws without a code until one is found or the list is empty,
            // in which case the returned code stays null.
            if (code == null)
            {
                // If none of the effects have a code, choose a random one from the possibilities.
                while (allConcepts.Count > 0)
                {
                    EventEffectConcept physicalConcept = allConcepts[random.Next(allConcepts.Count, out random)];
                    if (physicalConcept.Code != null)
                    {
                        code = physicalConcept.Code;
                        break;
                    }
                    // Removing the drawn entry guarantees the loop ends, since the list shrinks on
                    // every miss.
                    allConcepts.Remove(physicalConcept);
                }
            }
            return new EventEffectConcept(concept, code);
        }

        /// <summary>
        /// Records the outcome in the history and the story according to the narrative level, then
        /// applies its effects. For narrative levels other than the two handled here, only the
        /// effects are applied.
        /// </summary>
        public GameState ApplyEventOutcome(GameState state, Event @event, EventOutcome outcome)
        {
            // The story element stores card IDs for the related non-character cards that are
            // actual cards, and stores related story characters as their index in
            // state.StoryCharacters, matched by name.
            if (state.NarrativeLevel == NarrativeLevel.FullStory
                || (state.NarrativeLevel == NarrativeLevel.OpenerOnly && @event.IsPivotal))
            {
                // Either the player opted for the full story, or the event is a story opener.
                // Either way we want to generate a dedicated historical element and storyline element for the event.
                state = state
                    .WithHistory(state.History.Add(new EventHistoricalElement(state.NumTurn, $"{outcome.FirstSentence} {outcome.SecondSentence}")))
                    .WithStory(state.Story.Add(new EventStoryElement($"{outcome.FirstSentence} {outcome.SecondSentence}", outcome.ImageURL, state.NumTurn,
                        outcome.RelatedNonCharacterCards.Select(c => c as Card).Where(c => c != null).Select(c => c!.ID).ToImmutableArray(),
                        outcome.RelatedCharacters.Select(c => c as StoryCharacter).Where(c => c != null).Select(c => state.StoryCharacters.FindIndex(sc => sc.Name == c!.Name)).ToImmutableArray()
                    )));

                // We don't need to update the saliency of the cards, moving them between the table and hands does that for us.
                state = this.StoryCharacterService.UpdateSaliency(state, outcome.RelatedCharacters);
            }
            else if (state.NarrativeLevel == NarrativeLevel.OpenerOnly)
            {
                // The player is interested in the mechanical effect of the card only, so use secondSentence as the text for a basic event.
                string secondSentence = outcome.SecondSentence ?? "";
                // Only the second sentence is used here, with an empty string in the history when
                // it is null, and no saliency update takes place.
                state = state
                    .WithHistory(state.History.Add(new EventHistoricalElement(state.NumTurn, secondSentence)))
                    .WithStory(state.Story.Add(new EventCardStoryElement(outcome.SecondSentence, outcome.ImageURL, state.NumTurn,
                        outcome.RelatedNonCharacterCards.Select(c => c as Card).Where(c => c != null).Select(c => c!.ID).ToImmutableArray()
                    )));
            }

            // Effects run in their listed order, each receiving the state produced by the one
            // before it, so reordering effects can change the result.
            foreach (IEventEffect effect in outcome.Effects)
            {
                state = effect.OnChosen(state, this.ServiceProvider);
            }
            return state;
        }

        /// <summary>
        /// Returns null when synthesis produced no event. Otherwise it builds a new Event whose two
        /// outcomes are rebuilt from outcome 0 and outcome 1 of the input, so any further outcomes
        /// are dropped. Every branch keeps the original effects and refills the related cards from
        /// the effects' specific card IDs.
        /// </summary>
        private async Task<Event?> FinalizeEvent(GameState state, Event? @event, bool allowCachedResponse)
        {
            if (@event == null)
            {
                return null;
            }

            // This branch, which enriches fully, matches the same narrative conditions that make
            // ApplyEventOutcome write a full story element.
            if (state.IsEnriched
                && (state.NarrativeLevel == NarrativeLevel.FullStory
                    || (state.NarrativeLevel == NarrativeLevel.OpenerOnly && @event.IsPivotal)))
            {
                // Enrich this goof.
                GameStateCore gameStateCore = this.ContextService.GetGameStateCore(state);
                EventCore initialEvent = this.ContextService.GetEventCore(state, @event);
                // Runs before the request so that a loyalty effect paired with one other effect is
                // sent to the enrichment service second rather than first.
                initialEvent = FixLoyaltyOrdering(initialEvent);

                EnrichedEventDetails eventDetails = await this.EnrichmentClient.EnrichEventAsync(
                    state.GetSessionTurn(), gameStateCore, initialEvent, allowCachedResponse: allowCachedResponse);

                // Both image downloads and the character conversion are started before any of them
                // is awaited, so the three run concurrently.
                Task<string> firstImageTask = this.EnrichmentClient.DownloadImageAsync(eventDetails.FirstContinuationImageURL);
                Task<string> secondImageTask = this.EnrichmentClient.DownloadImageAsync(eventDetails.SecondContinuationImageURL);

                // While the images are downloading, incorporate any new characters that have shown up.
                Task<ImmutableArray<StoryCharacter>> newCharactersTask = this.StoryCharacterService.ToStoryCharactersAsync(eventDetails.NewCharacters);

                // After WhenAll the individual awaits below complete immediately; a failure in any
                // of the three tasks surfaces here as an exception out of this method.
                await Task.WhenAll([firstImageTask, secondImageTask, newCharactersTask]);

                string firstImageID = await firstImageTask;
                string secondImageID = await secondImageTask;

                ImmutableArray<StoryCharacter> newStoryCharacters = await newCharactersTask;

                // Snapshot of cards in play and in hand, used only for the name search in both
                // continuations below.
                ImmutableArray<Card> cards = this.ZoneService.GetCardsInPlayAndHand(state);

                List<IVisibleStoryElement> firstBreakCharacters = [];
                List<IVisibleStoryElement> firstBreakNonCharacterCards = [];
                foreach (string newCharacter in eventDetails.FirstContinuationCharacters)
                {
                    IVisibleStoryElement? characterElement = this.StoryCharacterService.GetVisibleStoryCharacter(state, newCharacter, newStoryCharacters);
                    if (characterElement != null)
                    {
                        // An element with CardID -1 is treated as a story character; anything
                        // backed by a card goes into the non-character list instead.
                        if (characterElement.CardID == -1)
                        {
                            firstBreakCharacters.Add(characterElement);
                        }
                        else
                        {
                            firstBreakNonCharacterCards.Add(characterElement);
                        }
                    }
                }

                // Cards named by specific-card effects are always linked to the first
                // continuation, even if the enriched text never mentions them. The Contains checks
                // rely on element equality to avoid duplicates.
                foreach (IEventEffect effect in @event.Outcomes[0].Effects)
                {
                    if (effect is ISpecificCardEffect specificCardEffect)
                    {
                        Card? card = this.CardService.GetCard(state, specificCardEffect.SpecificCardID);
                        if (card != null && !firstBreakNonCharacterCards.Contains(card))
                        {
                            firstBreakNonCharacterCards.Add(card);
                        }
                    }
                }

                foreach (Card card in cards)
                {
                    if (card.CardType == CardType.Character)
                    {
                        continue;
                    }

                    // Links any non-character card whose name appears anywhere in either sentence,
                    // case-insensitively, so a short card name can also match inside a longer
                    // word.
                    if (eventDetails.FirstContinuationFirstSentence.Contains(card.Name, StringComparison.InvariantCultureIgnoreCase)
                        || eventDetails.FirstContinuationSecondSentence.Contains(card.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!firstBreakNonCharacterCards.Contains(card))
                        {
                            firstBreakNonCharacterCards.Add(card);
                        }
                    }
                }

                // Repeats the same three collection steps for the second continuation, using
                // outcome 1's effects and the second continuation's sentences and characters.
                List<IVisibleStoryElement> secondBreakCharacters = [];
                List<IVisibleStoryElement> secondBreakNonCharacterCards = [];
                foreach (string newCharacter in eventDetails.SecondContinuationCharacters)
                {
                    IVisibleStoryElement? characterElement = this.StoryCharacterService.GetVisibleStoryCharacter(state, newCharacter, newStoryCharacters);
                    if (characterElement != null)
                    {
                        if (characterElement.CardID == -1)
                        {
                            secondBreakCharacters.Add(characterElement);
                        }
                        else
                        {
                            secondBreakNonCharacterCards.Add(characterElement);
                        }
                    }
                }

                foreach (IEventEffect effect in @event.Outcomes[1].Effects)
                {
                    if (effect is ISpecificCardEffect specificCardEffect)
                    {
                        Card? card = this.CardService.GetCard(state, specificCardEffect.SpecificCardID);
                        if (card != null && !secondBreakNonCharacterCards.Contains(card))
                        {
                            secondBreakNonCharacterCards.Add(card);
                        }
                    }
                }

                foreach (Card card in cards)
                {
                    if (card.CardType == CardType.Character)
                    {
                        continue;
                    }

                    if (eventDetails.SecondContinuationFirstSentence.Contains(card.Name, StringComparison.InvariantCultureIgnoreCase)
                        || eventDetails.SecondContinuationSecondSentence.Contains(card.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!secondBreakNonCharacterCards.Contains(card))
                        {
                            secondBreakNonCharacterCards.Add(card);
                        }
                    }
                }

                bool isPivotal = @event.IsPivotal;
                string text = "";
                string imageID = "";
                // Polarity is set to 0 on both outcomes, which makes IsNegativeEvent judge this
                // event by the effect sum of its first outcome. The event's own text and image are
                // left empty.
                EventOutcome[] outcomes =
                [
                    new EventOutcome(
                        -1,
                        firstSentence: eventDetails.FirstContinuationFirstSentence,
                        secondSentence: eventDetails.FirstContinuationSecondSentence,
                        imageURL: firstImageID,
                        effects: @event.Outcomes[0].Effects,
                        relatedCharacters: [.. firstBreakCharacters],
                        relatedNonCharacterCards: [.. firstBreakNonCharacterCards],
                        polarity: 0),
                    new EventOutcome(
                        -1,
                        firstSentence: eventDetails.SecondContinuationFirstSentence,
                        secondSentence: eventDetails.SecondContinuationSecondSentence,
                        imageURL: secondImageID,
                        effects: @event.Outcomes[1].Effects,
                        relatedCharacters: [.. secondBreakCharacters],
                        relatedNonCharacterCards: [.. secondBreakNonCharacterCards],
                        polarity: 0)
                ];
                // The enriched event replaces the synthesized one; only IsPivotal and the effects
                // carry over unchanged.
                @event = new Event(isPivotal, text, imageID, [.. outcomes]);
            }
            else if (state.IsEnriched && state.NarrativeLevel == NarrativeLevel.OpenerOnly && !@event.IsPivotal)
            {
                // Enrich this goof, but only the text on the card as we already have the breaks.
                GameStateCore gameStateCore = this.ContextService.GetGameStateCore(state);
                // This branch is for opener-only play with a non-pivotal event: the outcome breaks
                // already exist, so only the card name, flavour text and image of each outcome are
                // requested.
                EventCore initialEvent = this.ContextService.GetEventCore(state, @event);

                // Loyalty must be changed to nonCharacterCard so we don't end up with a duplicate in the event text.
                initialEvent = ChangeLoyaltyEffectTypeToEventCard(initialEvent);
                // The ordering fix runs after the type change, so it sees the already converted
                // loyalty effects.
                initialEvent = FixLoyaltyOrdering(initialEvent);

                // Make sure all the specific cards referenced by effects have related context.
                ImmutableRandom random = state.Random;
                (EventOutcomeCore firstOutcome, random) = SetRelated(state, random, initialEvent.FirstOutcome);
                (EventOutcomeCore secondOutcome, random) = SetRelated(state, random, initialEvent.SecondOutcome);
                // Related cards are added to both outcomes with one random stream, passed from the
                // first call to the second. The advanced random is not written back to the state,
                // so the same state picks the same related cards each time.
                initialEvent = new EventCore(initialEvent.IsPivotal, firstOutcome, secondOutcome);

                // The response is expected to hold at least two cards, the first for outcome 0 and
                // the second for outcome 1.
                EnrichedEventCards eventCardDetails = await this.EnrichmentClient.EnrichEventCardsAsync(
                    state.GetSessionTurn(), gameStateCore, initialEvent, allowCachedResponse: allowCachedResponse);

                // Both images download concurrently and are awaited together before their IDs are
                // read.
                Task<string> firstImageTask = this.EnrichmentClient.DownloadImageAsync(eventCardDetails.Cards[0].ImageUrl);
                Task<string> secondImageTask = this.EnrichmentClient.DownloadImageAsync(eventCardDetails.Cards[1].ImageUrl);

                await Task.WhenAll([firstImageTask, secondImageTask]);

                string firstImageID = await firstImageTask;
                string secondImageID = await secondImageTask;

                // Only cards referenced by specific-card effects are linked here; related
                // characters stay empty, as the enriched text describes the cards and not the
                // characters.
                List<IVisibleStoryElement> firstBreakNonCharacterCards = [];
                foreach (IEventEffect effect in @event.Outcomes[0].Effects)
                {
                    if (effect is ISpecificCardEffect specificCardEffect)
                    {
                        Card? card = this.CardService.GetCard(state, specificCardEffect.SpecificCardID);
                        if (card != null && !firstBreakNonCharacterCards.Contains(card))
                        {
                            firstBreakNonCharacterCards.Add(card);
                        }
                    }
                }

                List<IVisibleStoryElement> secondBreakNonCharacterCards = [];
                foreach (IEventEffect effect in @event.Outcomes[1].Effects)
                {
                    if (effect is ISpecificCardEffect specificCardEffect)
                    {
                        Card? card = this.CardService.GetCard(state, specificCardEffect.SpecificCardID);
                        if (card != null && !secondBreakNonCharacterCards.Contains(card))
                        {
                            secondBreakNonCharacterCards.Add(card);
                        }
                    }
                }

                bool isPivotal = @event.IsPivotal;
                string text = @event.Text;
                string imageID = @event.ImageID;
                // Unlike the full enrichment path, the original event text, image and per-outcome
                // polarity are kept.
                EventOutcome[] outcomes =
                [
                    new EventOutcome(
                        -1,
                        firstSentence: eventCardDetails.Cards[0].Name,
                        secondSentence: eventCardDetails.Cards[0].FlavourText,
                        imageURL: firstImageID,
                        effects: @event.Outcomes[0].Effects,
                        relatedCharacters: [],
                        relatedNonCharacterCards: [.. firstBreakNonCharacterCards],
                        polarity: @event.Outcomes[0].Polarity),
                    new EventOutcome(
                        -1,
                        firstSentence: eventCardDetails.Cards[1].Name,
                        secondSentence: eventCardDetails.Cards[1].FlavourText,
                        imageURL: secondImageID,
                        effects: @event.Outcomes[1].Effects,
                        relatedCharacters: [],
                        relatedNonCharacterCards: [.. secondBreakNonCharacterCards],
                        polarity: @event.Outcomes[1].Polarity)
                ];
                // Only the names, flavour text and downloaded images come from enrichment;
                // everything else comes from the synthesized event.
                @event = new Event(isPivotal, text, imageID, [.. outcomes]);
            }
            else
            {
                // If we're not enriching this event, we still want to ensure the related entities are added to the breaks.
                List<IVisibleStoryElement> firstBreakNonCharacterCards = [];
                // Without enrichment the sentences and images stay as synthesized, but the related
                // non-character cards are recomputed from the specific-card effects.
                foreach (IEventEffect effect in @event.Outcomes[0].Effects)
                {
                    if (effect is ISpecificCardEffect specificCardEffect)
                    {
                        Card? card = this.CardService.GetCard(state, specificCardEffect.SpecificCardID);
                        if (card != null && !firstBreakNonCharacterCards.Contains(card))
                        {
                            firstBreakNonCharacterCards.Add(card);
                        }
                    }
                }

                List<IVisibleStoryElement> secondBreakNonCharacterCards = [];
                foreach (IEventEffect effect in @event.Outcomes[1].Effects)
                {
                    if (effect is ISpecificCardEffect specificCardEffect)
                    {
                        Card? card = this.CardService.GetCard(state, specificCardEffect.SpecificCardID);
                        if (card != null && !secondBreakNonCharacterCards.Contains(card))
                        {
                            secondBreakNonCharacterCards.Add(card);
                        }
                    }
                }

                bool isPivotal = @event.IsPivotal;
                string text = @event.Text;
                string imageID = @event.ImageID;
                // Any related characters the synthesized outcomes carried are replaced by an empty
                // list here.
                EventOutcome[] outcomes =
                [
                    new EventOutcome(
                        -1,
                        firstSentence: @event.Outcomes[0].FirstSentence,
                        secondSentence: @event.Outcomes[0].SecondSentence,
                        imageURL: @event.Outcomes[0].ImageURL,
                        effects: @event.Outcomes[0].Effects,
                        relatedCharacters: [],
                        relatedNonCharacterCards: [.. firstBreakNonCharacterCards],
                        polarity: @event.Outcomes[0].Polarity),
                    new EventOutcome(
                        -1,
                        firstSentence: @event.Outcomes[1].FirstSentence,
                        secondSentence: @event.Outcomes[1].SecondSentence,
                        imageURL: @event.Outcomes[1].ImageURL,
                        effects: @event.Outcomes[1].Effects,
                        relatedCharacters: [],
                        relatedNonCharacterCards: [.. secondBreakNonCharacterCards],
                        polarity: @event.Outcomes[1].Polarity)
                ];
                // This path never awaits anything, so the task it belongs to completes
                // synchronously.
                @event = new Event(isPivotal, text, imageID, [.. outcomes]);
            }

            return @event;
        }

        /// <summary>
        /// For both outcomes, rewrites each loyalty effect core whose type is StoryCharacter into
        /// the same effect with type NonCharacterCard, keeping its card ID and amount. Other effect
        /// cores and their positions stay as they are.
        /// </summary>
        private EventCore ChangeLoyaltyEffectTypeToEventCard(EventCore eventCore)
        {
            for (int i = 0; i < 2; i++)
            {
                EventOutcomeCore outcomeCore = (i == 0) ? eventCore.FirstOutcome : eventCore.SecondOutcome;
                bool outcomeCoreChanged = false;
                IEffectCore[] newEffectCores = outcomeCore.Effects.ToArray();
                for (int j = 0; j < newEffectCores.Length; j++)
                {
                    if (newEffectCores[j] is ModifySpecificCharacterLoyaltyEffectCore loyaltyEffectCore)
                    {
                        // Loyalty effects that already have a different type are left untouched,
                        // so running this twice gives the same result as running it once.
                        if (loyaltyEffectCore.EffectType == ModifySpecificCharacterLoyaltyEffectCore.EffectTypeEnum.StoryCharacter)
                        {
                            newEffectCores[j] = new ModifySpecificCharacterLoyaltyEffectCore(
                                loyaltyEffectCore.SpecificCardID,
                                loyaltyEffectCore.Amount,
                                ModifySpecificCharacterLoyaltyEffectCore.EffectTypeEnum.NonCharacterCard);
                            outcomeCoreChanged = true;
                        }
                    }
                }

                // An outcome is only rebuilt when something changed; its related character is kept
                // and the other outcome is carried over unchanged.
                if (outcomeCoreChanged)
                {
                    EventOutcomeCore newOutcomeCore = new(outcomeCore.RelatedCharacter, [.. newEffectCores]);
                    if (i == 0)
                    {
                        eventCore = new EventCore(eventCore.IsPivotal, newOutcomeCore, eventCore.SecondOutcome);
                    }
                    else
                    {
                        eventCore = new EventCore(eventCore.IsPivotal, eventCore.FirstOutcome, newOutcomeCore);
                    }
                }
            }

            return eventCore;
        }

        /// <summary>
        /// Swaps the two effect cores of an outcome when it holds exactly two and only the first is
        /// a loyalty effect. For example, [loyalty, X] becomes [X, loyalty], while [X, loyalty],
        /// [loyalty, loyalty] and any outcome with one or three effects are left alone.
        /// </summary>
        private EventCore FixLoyaltyOrdering(EventCore eventCore)
        {
            for (int i = 0; i < 2; i++)
            {
                EventOutcomeCore outcomeCore = i == 0 ? eventCore.FirstOutcome : eventCore.SecondOutcome;
                // Outcomes with any count other than two effects are skipped, so the swap never
                // has to choose among several positions.
                if (outcomeCore.Effects.Length != 2)
                {
                    continue;
                }

                if (outcomeCore.Effects[0] is not ModifySpecificCharacterLoyaltyEffectCore
                    || outcomeCore.Effects[1] is ModifySpecificCharacterLoyaltyEffectCore)
                {
                    continue;
                }

                // Works on a copy of the effects, so the original outcome core is not altered when
                // the outcome is rebuilt.
                IEffectCore[] newEffectCores = outcomeCore.Effects.ToArray();
                (newEffectCores[0], newEffectCores[1]) = (newEffectCores[1], newEffectCores[0]);
                EventOutcomeCore newOutcomeCore = new(outcomeCore.RelatedCharacter, [.. newEffectCores]);
                if (i == 0)
                {
                    eventCore = new EventCore(eventCore.IsPivotal, newOutcomeCore, eventCore.SecondOutcome);
                }
                else
                {
                    eventCore = new EventCore(eventCore.IsPivotal, eventCore.FirstOutcome, newOutcomeCore);
                }
            }

            return eventCore;
        }

        /// <summary>
        /// Fills an outcome up to two effects by appending related-card effects for cards in play,
        /// and returns the random advanced by any draws. The outcome's related character is set to
        /// null.
        /// </summary>
        private (EventOutcomeCore eventOutcomeCore, ImmutableRandom random) SetRelated(
            GameState state, ImmutableRandom random, EventOutcomeCore outcome)
        {
            // Each effect uses one of the two slots: 0 effects leave 2 slots, 1 effect leaves 1,
            // and 2 or more leave none, so nothing is added.
            int totalRelated = Math.Max(0, 2 - outcome.Effects.Length);
            List<int> specificCardIDs = [];
            List<Card> relatedCards = [];
            foreach (IEffectCore effectCore in outcome.Effects)
            {
                if (effectCore is ISpecificCardEffectCore specific)
                {
                    Card? card = (Card?)this.CardService.GetCard(state, specific.SpecificCardID);
                    if (card != null && !relatedCards.Contains(card))
                    {
                        specificCardIDs.Add(card.ID);
                        relatedCards.Add(card);
                    }
                }
            }

            // With no effects and five cards in play, a random card A is picked here, and the next
            // block then adds a neighbour B of A, so Related(A) and Related(B) are appended.
            if (totalRelated > 0 && relatedCards.Count == 0)
            {
                // If there are no related cards, set a random card as related, if any are in play.
                ImmutableArray<Card> possible = this.ZoneService.GetCardsInPlay(state, CardOwnershipQuery.Both);
                if (possible.Length > 0)
                {
                    random = random.Next(possible.Length, out int index);
                    relatedCards.Add(possible[index]);
                }
                // The slot is used up even when no card is in play. The count then stays at zero,
                // so the neighbour step below is skipped.
                totalRelated--;
            }

            // With one specific-card effect on card C, the one remaining slot goes to a neighbour
            // D of C, and only Related(D) is appended because C is already named by its effect.
            if (totalRelated > 0 && relatedCards.Count == 1)
            {
                // If there's one related card, add one of its neighbours as related, if any are in play.
                Card card = relatedCards[0];
                ImmutableArray<Card> possible = this.ZoneService.GetCardsInPlay(state, CardOwnershipQuery.Both);
                List<Card> adjacentCards = [];

                // A card without a board position treats every other card in play as a neighbour.
                if (card.BoardPosition.IsUndefined)
                {
                    adjacentCards.AddRange(possible);
                    adjacentCards.Remove(card);
                }
                else
                {
                    foreach (Card possibleCard in possible)
                    {
                        // A card counts as a neighbour if it has no position, shares the position,
                        // or is adjacent; the card itself is excluded by ID.
                        if (!possibleCard.BoardPosition.IsUndefined
                            && possibleCard.BoardPosition != card.BoardPosition
                            && !possibleCard.BoardPosition.IsAdjacentTo(card.BoardPosition))
                        {
                            continue;
                        }
                        if (possibleCard.ID != card.ID)
                        {
                            adjacentCards.Add(possibleCard);
                        }
                    }
                }

                if (adjacentCards.Count > 0)
                {
                    // There's at least one adjacent card, set one as related at random.
                    random = random.Next(adjacentCards.Count, out int index);
                    relatedCards.Add(adjacentCards[index]);
                }
            }

            // Drops the cards already named by specific-card effects, so only newly picked cards
            // become related effects.
            relatedCards.RemoveAll(c => specificCardIDs.Contains(c.ID));
            // The related-card effects are appended after the existing effects, whose order stays
            // as it was.
            outcome = new EventOutcomeCore(null, outcome.Effects.AddRange(relatedCards.Select(c => new RelatedEffectCore(c.ID))));
            return (outcome, random);
        }
    }
}
