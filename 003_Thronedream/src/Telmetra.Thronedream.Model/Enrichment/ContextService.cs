/*
 * Builds read-only core snapshots of a game state, its cards, an event's outcomes and effects,
 * fetching each service it needs from the service provider at the moment of the call.
 * GetGameStateCore runs GetCardCore over every card in play and in hand without synthesis context,
 * and GetEventCore turns the first two outcomes into effect cores. Effect conversion always goes
 * through an EffectContext holding the state, the card (null for event outcomes) and the provider.
 * AddHistoryText is the one method here that returns a changed state. The provider is the only
 * state the service keeps.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Immutable;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.History;
using Telmetra.Thronedream.Model.Abilities;
using Telmetra.Thronedream.Model.Acts;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation;
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;

namespace Telmetra.Thronedream.Model.Enrichment
{
    internal class ContextService : IContextService
    {
        private readonly IServiceProvider ServiceProvider;

        public ContextService(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        /// <summary>
        /// Every effect is converted against one shared context, so the returned cores line up
        /// index for index with the input effects.
        /// </summary>
        public (ImmutableArray<IEffectCore> coreEffects, int abilityEffectIndex) GetEffectCores(GameState state, Card card, ImmutableArray<IEffect> effects)
        {
            var context = new EffectContext(state, card, ServiceProvider);
            var coreEffects = effects.Select(e => e.ToEffectCore(context)).ToImmutableArray();
            // FirstOrDefault gives null when no ability effect exists, and IndexOf of that null
            // yields -1 as long as the array holds no null entry.
            var abilityEffectIndex = effects.IndexOf(effects.FirstOrDefault(e => e is IAbilityEffect));
            return (coreEffects, abilityEffectIndex);
        }

        /// <summary>
        /// Without synthesis context the core carries null effects and a defining-characteristic
        /// index of -1. The same -1 comes out when the context is asked for but no such effect
        /// exists.
        /// </summary>
        public CardCore GetCardCore(GameState state, Card card, bool includeSynthesisContext = false)
        {
            ImmutableArray<IEffectCore>? effects = null;
            int definingCharacteristic = -1;
            if (includeSynthesisContext)
            {
                effects = GetEffectCores(state, card, card.Effects).coreEffects;
                definingCharacteristic = card.Effects.IndexOf(card.Effects.FirstOrDefault(e => e is IDefiningCharacteristicEffect));
            }

            ImmutableArray<int>? threatenedLocations = null;
            // Threatened locations stay null when the card has no initial threat positions.
            // Positions with no location card are dropped, so two positions with only one location
            // give a one-entry list.
            if (card.InitialThreatPositions != null && card.InitialThreatPositions.Length > 0)
            {
                var locationAtPositionGetter = ServiceProvider.GetRequiredService<ILocationAtPositionGetter>();
                threatenedLocations = card.InitialThreatPositions
                    .Select(p => locationAtPositionGetter.GetLocationCard(state, p))
                    .Where(l => l != null)
                    .Select(l => l.ID)
                    .ToImmutableArray();
            }

            var locationService = ServiceProvider.GetRequiredService<ILocationService>();
            // The home-location check runs only for location cards, since && skips IsHomeLocation
            // for every other type.
            return new CardCore(card.ID, card.Name, card.FlavourText, card.PrecipitatingEvent,
                                card.Cost, card.IsOwnedByPlayer, card.CardSource, card.CardType, card.Zone,
                                card.Strength, card.Damage, card.Loyalty,
                                card.BoardPosition, card.AccessDirection,
                                card.NumThreatCopiesCreated > 1, threatenedLocations, effects,
                                definingCharacteristic, card.DependencyID,
                                card.CardType == CardType.Location && locationService.IsHomeLocation(card));
        }

        public GameStateCore GetGameStateCore(GameState state)
        {
            var zoneService = ServiceProvider.GetRequiredService<IZoneService>();
            var resourceService = ServiceProvider.GetRequiredService<IResourceService>();
            var progressionService = ServiceProvider.GetRequiredService<IProgressionService>();
            var unitService = ServiceProvider.GetRequiredService<IUnitService>();
            var actService = ServiceProvider.GetRequiredService<IActService>();

            // Cards here are built without synthesis context, so none of them carries effect
            // cores.
            var cards = zoneService.GetCardsInPlayAndHand(state)
                .Select(card => GetCardCore(state, card))
                .ToImmutableArray();

            var storyCharacters = state.StoryCharacters
                .Select(c => new StoryCharacterCore(c.Name, c.Description))
                .ToImmutableArray();

            var resourcesGeneratedPerTurn = resourceService.CalculateResourceGeneration(state).Resources.ConvertedTotal;

            var (lowerValue, upperValue) = progressionService.GetCardValueRange(state);

            var playerUnits = zoneService.GetCards(state, CardType.Unit, CardZone.Board, CardOwnershipQuery.Player);
            // Average throws on an empty sequence, so a player with no units on the board yields
            // 0.0.
            var avgUnitStrength = playerUnits.Length == 0 ? 0.0 : playerUnits.Average(u => unitService.CalculateEffectiveStrength(u));

            // With no act, goal is null: clarification text is null, start turn and act number
            // default to 1 and progress to Early.
            var goal = state.Act?.GoalCondition;

            return new GameStateCore(
                state.NarrativeLevel,
                state.PCName,
                state.PCDescription,
                state.Setting,
                state.Notes,
                state.NumTurn,
                cards,
                storyCharacters,
                state.History.ToImmutableArray(),
                resourcesGeneratedPerTurn,
                (lowerValue + upperValue) / 2,
                avgUnitStrength,
                state.Act?.NarrativeGoal,
                goal?.GetClarificationText(ServiceProvider, state),
                state.Act?.NumStartTurn ?? 1,
                state.Act?.NumAct ?? 1,
                goal?.GetActProgress(ServiceProvider, state) ?? ActProgress.Early,
                actService.GetTimeLeftInAct(state),
                state.Status,
                state.PlayerDomainSizeModifier);
        }

        /// <summary>
        /// Only outcomes 0 and 1 are read; an event with fewer than two outcomes throws on the
        /// indexer.
        /// </summary>
        public EventCore GetEventCore(GameState state, Event @event)
        {
            return new EventCore(@event.IsPivotal,
                                 GetEventOutcomeCore(state, @event.Outcomes[0]),
                                 GetEventOutcomeCore(state, @event.Outcomes[1]));
        }

        /// <summary>
        /// A null or empty historyText returns the state untouched, even when internalText is
        /// given.
        /// </summary>
        public GameState AddHistoryText(GameState state, string historyText, string internalText, int relatedCardID, params (string, string)[] placeholderSubstitutions)
        {
            if (string.IsNullOrEmpty(historyText))
            {
                return state;
            }

            // Substitutions apply in order, each to the text the previous one produced, so a
            // replacement can itself be hit by a later placeholder.
            foreach (var (placeholder, replacement) in placeholderSubstitutions)
            {
                historyText = historyText.Replace(placeholder, replacement);
            }

            // The state change is added before internalText is appended, so the shown text leaves
            // it out while the stored history entry keeps it.
            state = state.AddStateChange(new HistoryTextStateChange(state, historyText, relatedCardID));
            if (!string.IsNullOrEmpty(internalText))
            {
                // internalText is joined with no separator, so any spacing has to be part of
                // internalText itself.
                historyText += internalText;
            }

            // The history entry is stamped with the turn of the state after the state change was
            // added.
            return state.WithHistory(state.History.Add(new TextHistoricalElement(state.NumTurn, historyText)));
        }

        private EventOutcomeCore GetEventOutcomeCore(GameState state, EventOutcome outcome)
        {
            // A story-character index inside range wins; otherwise the first related character's
            // name is used, or null when there is none.
            var relatedCharacter = outcome.RelatedStoryCharacterIdx >= 0 && outcome.RelatedStoryCharacterIdx < state.StoryCharacters.Count
                ? state.StoryCharacters[outcome.RelatedStoryCharacterIdx].Name
                : outcome.RelatedCharacters.FirstOrDefault()?.Name;

            // Outcome effects belong to no card, so the context is built with a null card.
            var context = new EffectContext(state, null, ServiceProvider);
            var effects = outcome.Effects.Select(e => e.ToEffectCore(context)).ToImmutableArray();

            return new EventOutcomeCore(relatedCharacter, effects);
        }
    }
}
