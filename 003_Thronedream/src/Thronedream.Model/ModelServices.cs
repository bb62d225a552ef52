/*
 * Wires the model layer into a Microsoft dependency-injection container. RegisterServices first
 * lets the utility library register its own services, then adds the model's services grouped by
 * game area. Most are singletons, a few are transient, and several concrete classes are registered
 * with no interface at all. Some interfaces are registered more than once so consumers can receive
 * every implementation together. The enrichment client is shared across two interfaces through
 * factory registrations, and AddSingletonClassAndInterface lets one singleton answer to both its
 * class and its interface.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Model.Abilities;
using Telmetra.Thronedream.Model.Acts;
using Telmetra.Thronedream.Model.Acts.Goals;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis.Dependency;
using Telmetra.Thronedream.Model.Characters;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.EndGame;
using Telmetra.Thronedream.Model.EndTurn;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Enrichment.Status;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Locations.Effects;
using Telmetra.Thronedream.Model.Persistence;
using Telmetra.Thronedream.Model.Persistence.Handlers;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.StartTurn;
using Telmetra.Thronedream.Model.Story;
using Telmetra.Thronedream.Model.Targetting;
using Telmetra.Thronedream.Model.Text;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Units.Effects;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model;

public static class ModelServices {
  public static void RegisterServices(IServiceCollection serviceCollection) {
    UtilityHelper.RegisterServices(serviceCollection);

    ////////
    serviceCollection.AddSingleton<Version>(AppSettings.Version);

    // Transient registrations give a new DebugService or GameService on every resolution. A
    // singleton that takes one of them keeps whichever instance it got for the container's
    // lifetime.
    serviceCollection.AddTransient<IDebugService, DebugService>();
    serviceCollection.AddTransient<IGameService, GameService>();

    serviceCollection.AddSingleton<IGameQueryService, GameQueryService>();
    serviceCollection.AddSingleton<IGameParameters, GameParameters>();

    // As a singleton, the intro handler has its enrichment client, context service and act service
    // resolved once and keeps them.
    serviceCollection.AddSingleton<IGenerateIntroTaskHandler, GenerateIntroTaskHandler>();

    ////////
    serviceCollection.AddSingleton<IAbilityService, AbilityService>();

    ////////
    serviceCollection.AddSingleton<IActService, ActService>();
    serviceCollection.AddSingleton<IGenerateActTaskHandler, GenerateActTaskHandler>();
    serviceCollection.AddSingleton<IGenerateActDetailsTaskHandler, GenerateActDetailsTaskHandler>();

    // Act goals
    serviceCollection.AddSingleton<IActGoalApplier, BalancingBaselineActGoalApplier>();
    // Registrations of IActGoalApplier accumulate. Resolving IEnumerable<IActGoalApplier> yields
    // all seven appliers in this order, while resolving a single IActGoalApplier yields the last
    // one registered.
    serviceCollection.AddSingleton<IActGoalApplier, ControlLocationActGoalApplier>();
    serviceCollection.AddSingleton<IActGoalApplier, DefeatArmyActGoalApplier>();
    serviceCollection.AddSingleton<IActGoalApplier, DefendActGoalApplier>();
    serviceCollection.AddSingleton<IActGoalApplier, ExpandDomainActGoalApplier>();
    serviceCollection.AddSingleton<IActGoalApplier, RaiseArmyActGoalApplier>();
    // TakeActionActGoalApplier can also be injected by its concrete type, and that injection and
    // the applier list share the same instance.
    serviceCollection.AddSingletonClassAndInterface<IActGoalApplier, TakeActionActGoalApplier>();

    ////////
    serviceCollection.AddSingleton<ICardGenerationService, CardGenerationService>();
    // Unlike the card services around it, CardService is transient, so each resolution gets its
    // own instance.
    serviceCollection.AddTransient<ICardService, CardService>();
    serviceCollection.AddSingleton<ICardSynthesisService, CardSynthesisService>();
    serviceCollection.AddSingleton<IPlayService, PlayService>();
    serviceCollection.AddSingleton<IProgressionService, ProgressionService>();
    serviceCollection.AddSingleton<IThreatConditionCardSynthesisService, ThreatConditionCardSynthesisService>();

    serviceCollection.AddSingleton<IDraftPlayerCardsTaskHandler, DraftPlayerCardsTaskHandler>();
    serviceCollection.AddSingleton<IGenerateInitialHandTaskHandler, GenerateInitialHandTaskHandler>();

    // Registered by class only, so consumers must ask for CardDependencyService itself rather than
    // an interface.
    serviceCollection.AddSingleton<CardDependencyService>();
    serviceCollection.AddSingleton<IRelatedCardsIdentifier, RelatedCardsIdentifier>();

    ////////
    serviceCollection.AddSingleton<ICharacterService, CharacterService>();
    serviceCollection.AddSingleton<IStoryCharacterService, StoryCharacterService>();

    ////////
    serviceCollection.AddSingleton<IEffectFactoryTable, EffectFactoryTable>();
    serviceCollection.AddSingleton<IEffectSynthesisService, EffectSynthesisService>();
    serviceCollection.AddSingleton<IEffectService, EffectService>();

    ////////
    serviceCollection.AddSingleton<IEndGameService, EndGameService>();
    serviceCollection.AddSingleton<IGenerateEndGameEventTaskHandler, GenerateEndGameEventTaskHandler>();

    ////////
    serviceCollection.AddSingleton<IEndTurnService, EndTurnService>();

    ////////
    serviceCollection.AddSingleton<EnrichmentClient>();
    // Client authentication uses the Google-based implementation, and as a singleton one instance
    // serves the whole application.
    serviceCollection.AddSingleton<IClientAuthenticationService, ClientGoogleAuthenticationService>();
    serviceCollection.AddSingleton<IContextService, ContextService>();
    serviceCollection.AddSingleton<IContextSummarizationService, ContextSummarizationService>();
    // IEnrichmentClient and, further down, IUserService both resolve to the single
    // EnrichmentClient singleton registered above, so any state it holds is shared between the two
    // roles.
    serviceCollection.AddSingleton<IEnrichmentClient>(sp => sp.GetRequiredService<EnrichmentClient>());

    serviceCollection.AddSingleton<IStatusService, StatusService>();
    serviceCollection.AddSingleton<IUserService>(sp => sp.GetRequiredService<EnrichmentClient>());

    serviceCollection.AddSingleton<IGenerateInitialPositionTaskHandler, GenerateInitialPositionTaskHandler>();
    serviceCollection.AddSingleton<ISummarizeContextTaskHandler, SummarizeContextTaskHandler>();

    ////////
    serviceCollection.AddSingleton<IEventService, EventService>();
    serviceCollection.AddSingleton<IEventSynthesizer, EventSynthesizer>();
    serviceCollection.AddSingleton<IGenerateEventTaskHandler, GenerateEventTaskHandler>();

    serviceCollection.AddSingleton<ISpecificCardEffectProximityService, SpecificCardEffectProximityService>();

    // These helper classes, like the effect factories further on, are injected by their concrete
    // type.
    serviceCollection.AddSingleton<PivotalTurnsIdentifier>();
    serviceCollection.AddSingleton<NegativeEventProbabilityCalculator>();

    ////////
    serviceCollection.AddSingleton<ILocationPillagedDeterminer, LocationPillagedDeterminer>();

    serviceCollection.AddSingleton<ILocationService, LocationService>();
    serviceCollection.AddSingleton<AtEndOfTurnLocationRepairsDamageEffectFactory>();

    ////////
    serviceCollection.AddSingleton<IGameStateLoader, GameStateLoader>();
    serviceCollection.AddSingleton<IImagePersistence, ImagePersistence>();

    // Every version handler is added under IVersionHandler, so a consumer taking
    // IEnumerable<IVersionHandler> receives all seven in this order.
    serviceCollection.AddSingleton<IVersionHandler, V_00_05_00_Handler>();
    serviceCollection.AddSingleton<IVersionHandler, V_00_10_01_Handler>();
    serviceCollection.AddSingleton<IVersionHandler, V_00_12_00_Handler>();
    serviceCollection.AddSingleton<IVersionHandler, V_00_13_01_Handler>();
    serviceCollection.AddSingleton<IVersionHandler, V_00_22_00_Handler>();
    serviceCollection.AddSingleton<IVersionHandler, V_00_25_02_Handler>();
    serviceCollection.AddSingleton<IVersionHandler, V_00_33_00_Handler>();

    ////////
    serviceCollection.AddSingleton<IResourceService, ResourceService>();
    serviceCollection.AddSingleton<IResourceValuator, ResourceValuator>();

    ////////
    serviceCollection.AddSingleton<IStartTurnService, StartTurnService>();

    ////////
    serviceCollection.AddSingleton<IStoryService, StoryService>();

    ////////
    serviceCollection.AddSingleton<ITargettingService, TargettingService>();

    ////////
    serviceCollection.AddSingleton<ITextService, TextService>();

    ////////
    serviceCollection.AddSingleton<ProximityToPivotalThreatsWeighter>();
    serviceCollection.AddSingleton<IThreatService, ThreatService>();
    serviceCollection.AddSingleton<IGenerateAnticipatedThreatTaskHandler, GenerateAnticipatedThreatTaskHandler>();

    serviceCollection.AddSingleton<IThreatLocalConditionPositioner, ThreatLocalConditionPositioner>();

    // The lookup table is a concrete-type singleton, created once and reused by whatever requests
    // it.
    serviceCollection.AddSingleton<ThreatDuplicateWeightsLookupTable>();

    ////////
    serviceCollection.AddSingleton<ICombatService, CombatService>();
    serviceCollection.AddSingleton<IModifiedCombatDamageCalculator, ModifiedCombatDamageCalculator>();
    serviceCollection.AddSingleton<IUnitService, UnitService>();

    // These unit effect factories, like the location one above, can be resolved only by their
    // class.
    serviceCollection.AddSingleton<ColocatedUnitsDealLessDamageEffectFactory>();
    serviceCollection.AddSingleton<UnitHealsAdditionalDamagePerTurnEffectFactory>();

    ////////
    serviceCollection.AddSingleton<IBoardService, BoardService>();
    // Board traversal, position lookup and movement each get a single shared instance.
    serviceCollection.AddSingleton<IBoardTraverser, BoardTraverser>();
    serviceCollection.AddSingleton<ILocationAtPositionGetter, LocationAtPositionGetter>();
    serviceCollection.AddSingleton<IMovementService, MovementService>();

    serviceCollection.AddSingleton<IZoneService, ZoneService>();
    serviceCollection.AddSingleton<IZoneChangingService, ZoneChangingService>();
  }

  /// <summary>
  /// Registers TClass as a singleton and maps TInterface to a factory that resolves that same
  /// TClass, so both resolve to one shared instance. Pairing AddSingleton&lt;TInterface, TClass&gt;
  /// with AddSingleton&lt;TClass&gt; would instead create two separate instances. Because
  /// registrations are added rather than replaced, the interface mapping joins any earlier ones for
  /// TInterface.
  /// </summary>
  public static void AddSingletonClassAndInterface<TInterface, TClass>(this IServiceCollection serviceCollection) where TInterface : class where TClass : class, TInterface {
    serviceCollection.AddSingleton<TClass>();
    serviceCollection.AddSingleton<TInterface>(sp => sp.GetRequiredService<TClass>());
  }
}
