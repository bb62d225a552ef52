/*
 * Builds the dependency-injection graph for the Unity view layer, then connects the resolved UI
 * controls to the scene. RegisterServices only records registrations. Each factory runs on first
 * resolution, so a factory may depend on a service that is registered further down. Most
 * MonoBehaviour services go onto one shared "ViewManager" GameObject through AddComponent and are
 * wired with Initialize. InitializeServices must run once the provider is built: it stores the
 * provider for the static GetService, registers both tooltip controls and adds the top-level
 * control roots to the root UI document.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.View.Animation;
using Telmetra.Thronedream.View.Animation.ChangeHandlers;
using Telmetra.Thronedream.View.Board;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Tooltips;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View
{
    public static class ViewServices
    {
        /// <summary>
        /// Holds the provider given to InitializeServices. It stays null until that call, so
        /// GetService fails if it is used earlier.
        /// </summary>
        private static IServiceProvider? ServiceProvider;

        /// <summary>
        /// Only adds registrations and creates no objects. Unity lookups such as GameObject.Find
        /// happen later, when a service is first resolved, so the scene must be loaded by then.
        /// </summary>
        public static void RegisterServices(IServiceCollection serviceCollection)
        {
            // Keyed Unity Artifacts
            serviceCollection.AddKeyedSingleton("Root UI Document", (sp, _) =>
            {
                // GameObject.Find only matches active objects. The scene needs an active object
                // named "UI" with a UIDocument, or GetComponent is called on null and throws.
                var document = GameObject.Find("UI").GetComponent<UIDocument>();
                var css = Resources.Load<StyleSheet>("ThronedreamUSS");
                // The stylesheet goes onto the root visual element once, because this keyed
                // singleton's factory runs once per provider. Every element later added under the
                // root picks up these styles.
                document.rootVisualElement.styleSheets.Add(css);
                return document;
            });
            // One shared host object. Every factory below that resolves this key adds its
            // component to the same GameObject, so those services share one lifetime in the scene.
            serviceCollection.AddKeyedSingleton("ViewManager", (sp, _) => new GameObject("ViewManager"));

            // Singletons
            serviceCollection.AddSingleton<IAnimationService>(sp => 
            {
                // MonoBehaviours cannot be built by constructor injection. AddComponent creates
                // the instance, which means the component sits on the ViewManager object rather
                // than on its own.
                var animationService = sp.GetRequiredKeyedService<GameObject>("ViewManager").AddComponent<AnimationService>();
                return animationService;
            });

            // Each handler is registered under the same interface. Resolving
            // IEnumerable<IChangeHandler> yields all fifteen in this order, while resolving a
            // single IChangeHandler returns only the last one, UnitModifyDamageChangeHandler.
            serviceCollection.AddSingleton<IChangeHandler, ActiveConditionPlayedRemovedChangesHandler>();
            serviceCollection.AddSingleton<IChangeHandler, CardCostModifiedChangeHandler>();
            serviceCollection.AddSingleton<IChangeHandler, CardDiscardedChangeHandler>();
            serviceCollection.AddSingleton<IChangeHandler, CardDraftedChangeHandler>();
            serviceCollection.AddSingleton<IChangeHandler, CardPlayedChangesHandler>();
            serviceCollection.AddSingleton<IChangeHandler, CharacterLoyaltyModifiedChangeHandler>();
            serviceCollection.AddSingleton<IChangeHandler, ExertUnexertChangesHandler>();
            serviceCollection.AddSingleton<IChangeHandler, FloatingMarkerChangeHandler>();
            serviceCollection.AddSingleton<IChangeHandler, LocationModifyDamageChangeHandler>();
            serviceCollection.AddSingleton<IChangeHandler, ResourcesGeneratedChangeHandler>();
            serviceCollection.AddSingleton<IChangeHandler, ResourcesModifiedChangeHandler>();
            serviceCollection.AddSingleton<IChangeHandler, SmallEventChangesHandler>();
            serviceCollection.AddSingleton<IChangeHandler, TokenMovementChangeHandler>();
            serviceCollection.AddSingleton<IChangeHandler, TokenRemovedChangeHandler>();
            serviceCollection.AddSingleton<IChangeHandler, UnitModifyDamageChangeHandler>();
            serviceCollection.AddSingleton<IChangeHandlerService, ChangeHandlerService>();

            serviceCollection.AddSingleton<BoardViewParameters>();
            serviceCollection.AddSingleton<IBoardCellFactory, BoardCellFactory>();
            serviceCollection.AddSingleton<IBoardController>(sp =>
            {
                // The board gets its own "Board" GameObject. The component is created before its
                // dependencies are resolved, so a failing dependency leaves that GameObject behind
                // in the scene.
                var boardController = new GameObject("Board").AddComponent<BoardController>();
                var audioService = sp.GetRequiredService<IAudioService>();
                var tokenFactory = sp.GetRequiredService<IBoardTokenFactory>();
                var cellFactory = sp.GetRequiredService<IBoardCellFactory>();
                var boardViewParameters = sp.GetRequiredService<BoardViewParameters>();
                var viewParameters = sp.GetRequiredService<IViewParameters>();
                var boardCameraController = sp.GetRequiredService<ICameraController>();
                var imageCache = sp.GetRequiredService<IImageCache>();
                var textureCache = sp.GetRequiredService<IBoardTextureCache>();
                var mouseHandlerService = sp.GetRequiredService<IMouseHandlerService>();
                var cardTooltipControl = sp.GetRequiredService<CardTooltipControl>();
                var textTooltipControl = sp.GetRequiredService<TextTooltipControl>();
                // Wiring happens through Initialize instead of a constructor because the instance
                // comes from AddComponent. Resolving the board pulls in the camera, mouse
                // handling, caches and both tooltip controls, along with everything each of them
                // depends on.
                boardController.Initialize(audioService, tokenFactory, cellFactory, boardViewParameters, 
                    viewParameters, boardCameraController, imageCache, textureCache, mouseHandlerService,
                    cardTooltipControl, textTooltipControl);
                return boardController;
            });
            serviceCollection.AddSingleton<IBoardTokenFactory, BoardTokenFactory>();
            serviceCollection.AddSingleton<ICameraController>(sp =>
            {
                // Adds to the existing "Main Camera" object, which must be active when this
                // resolves. Resolving the camera also creates the root UI document and therefore
                // applies its stylesheet.
                var cameraController = GameObject.Find("Main Camera").AddComponent<CameraController>();
                var scalingService = sp.GetRequiredService<IScalingService>();
                var viewParameters = sp.GetRequiredService<IViewParameters>();
                var viewSettings = sp.GetRequiredService<IViewSettings>();
                var rootUIDocument = sp.GetRequiredKeyedService<UIDocument>("Root UI Document");
                var uiMouseService = sp.GetRequiredService<UIMouseService>();
                cameraController.Initialize(scalingService, viewParameters, viewSettings, uiMouseService, rootUIDocument);
                return cameraController;
            });
            serviceCollection.AddSingleton<ILocationEffectMarkerTextMaterialCache, LocationEffectMarkerTextMaterialCache>();

            serviceCollection.AddSingleton<BugReportingControl>();
            serviceCollection.AddSingleton<CombatWindowControl>();
            serviceCollection.AddSingleton<ConsoleControl>();
            serviceCollection.AddSingleton<ContextOptionsControl>();
            serviceCollection.AddSingleton<DemoCardsWindowControl>();
            serviceCollection.AddSingleton<IntroWindowControl>();
            // The interface is forwarded to the concrete singleton, so IIntroWindowControl and
            // IntroWindowControl return the same instance. Registering the interface with its
            // implementation type alone would create a second, separate control.
            serviceCollection.AddSingleton<IIntroWindowControl, IntroWindowControl>(sp => sp.GetRequiredService<IntroWindowControl>());
            serviceCollection.AddSingleton<DraftWindowControl>();
            // The same forwarding applies here, giving one shared DraftWindowControl for both
            // service types.
            serviceCollection.AddSingleton<IDraftWindowControl, DraftWindowControl>(sp => sp.GetRequiredService<DraftWindowControl>());
            serviceCollection.AddSingleton<EventWindowControl>();
            serviceCollection.AddSingleton<GameControl>();
            serviceCollection.AddSingleton<GlobalConditionsControl>();
            serviceCollection.AddSingleton<HandControl>();
            serviceCollection.AddSingleton<MessageBoxControl>();
            serviceCollection.AddSingleton<MetricsControl>();
            serviceCollection.AddSingleton<ActControl>();
            serviceCollection.AddSingleton<AlternateContinuationWindowControl>();
            // ISimpleContinuationWindowControl resolves to the one
            // AlternateContinuationWindowControl registered just above, not to a new object.
            serviceCollection.AddSingleton<ISimpleContinuationWindowControl, AlternateContinuationWindowControl>(sp => sp.GetRequiredService<AlternateContinuationWindowControl>());
            serviceCollection.AddSingleton<SmallEventControl>();
            serviceCollection.AddSingleton<StatusMessagesControl>();
            serviceCollection.AddSingleton<StoryContinuationWindowControl>();
            serviceCollection.AddSingleton<StoryWindowControl>();
            serviceCollection.AddSingleton<ThreatCardPlayedControl>();
            serviceCollection.AddSingleton<RenameCardWindowControl>();

            serviceCollection.AddSingleton<IAudioHelper, AudioHelper>();
            // Audio lives on its own new GameObject named "Audio", not on the ViewManager.
            serviceCollection.AddSingleton<IAudioService>(sp => new GameObject("Audio").AddComponent<AudioService>());
            serviceCollection.AddSingleton<IBoardTextureCache>(sp =>
            {
                // This resolves IImageCache and IVisualElementToTextureRenderer, which are
                // registered further down. That works because this factory runs only on first
                // resolution, after all registrations exist.
                var boardTextureCache = sp.GetRequiredKeyedService<GameObject>("ViewManager").AddComponent<BoardTextureCache>();
                var imageCache = sp.GetRequiredService<IImageCache>();
                var visualElementToTextureRenderer = sp.GetRequiredService<IVisualElementToTextureRenderer>();
                boardTextureCache.Initialize(imageCache, visualElementToTextureRenderer);
                return boardTextureCache;
            });
            serviceCollection.AddSingleton<ICardClipboardService>(sp =>
            {
                // The clipboard service registered next is resolved inside this factory. Both
                // components end up on the ViewManager object.
                var cardClipboardService = sp.GetRequiredKeyedService<GameObject>("ViewManager").AddComponent<CardClipboardService>();
                var mouseHandlerService = sp.GetRequiredService<IMouseHandlerService>();
                var imageCache = sp.GetRequiredService<IImageCache>();
                var viewParameters = sp.GetRequiredService<IViewParameters>();
                var clipboardService = sp.GetRequiredService<IClipboardService>();
                cardClipboardService.Initialize(mouseHandlerService, imageCache, viewParameters, clipboardService);
                return cardClipboardService;
            });
            serviceCollection.AddSingleton<IClipboardService>(sp =>
            {
                var clipboardService = sp.GetRequiredKeyedService<GameObject>("ViewManager").AddComponent<ClipboardService>();
                var visualElementToTextureRenderer = sp.GetRequiredService<IVisualElementToTextureRenderer>();
                clipboardService.Initialize(visualElementToTextureRenderer);
                return clipboardService;
            });
            serviceCollection.AddSingleton<IConceptPreparationService>(sp =>
            {
                var conceptPreparationService = sp.GetRequiredKeyedService<GameObject>("ViewManager")
                    .AddComponent<ConceptPreparationService>();
                var imageCache = sp.GetRequiredService<IImageCache>();
                var visualElementToTextureRenderer = sp.GetRequiredService<IVisualElementToTextureRenderer>();
                var textureOperations = sp.GetRequiredService<ITextureOperations>();
                conceptPreparationService.Initialize(imageCache, visualElementToTextureRenderer, textureOperations);
                return conceptPreparationService;
            });
            // Coroutine support is a plain component with no Initialize step.
            serviceCollection.AddSingleton<ICoroutineService>(sp =>
                sp.GetRequiredKeyedService<GameObject>("ViewManager").AddComponent<CoroutineService>());
            serviceCollection.AddSingleton<IIconPreparationService>(sp =>
            {
                var iconPreparationService = sp.GetRequiredKeyedService<GameObject>("ViewManager").AddComponent<IconPreparationService>();
                var imageCache = sp.GetRequiredService<IImageCache>();
                var visualElementToTextureRenderer = sp.GetRequiredService<IVisualElementToTextureRenderer>();
                iconPreparationService.Initialize(imageCache, visualElementToTextureRenderer);
                return iconPreparationService;
            });
            serviceCollection.AddSingleton<IImageCache>(sp =>
                sp.GetRequiredKeyedService<GameObject>("ViewManager").AddComponent<ImageCache>());
            // IMessageBox shares the MessageBoxControl singleton, the same instance that
            // InitializeServices attaches to the root UI.
            serviceCollection.AddSingleton<IMessageBox, MessageBoxControl>(sp => 
                sp.GetRequiredService<MessageBoxControl>());
            serviceCollection.AddSingleton<IMouseHandlerService>(sp =>
            {
                // Resolving mouse handling also creates the animation service and the root UI
                // document if they do not exist yet.
                var mouseHandlerService = sp.GetRequiredKeyedService<GameObject>("ViewManager").AddComponent<MouseHandlerService>();
                var rootUIDocument = sp.GetRequiredKeyedService<UIDocument>("Root UI Document");
                var animationService = sp.GetRequiredService<IAnimationService>();
                var uiMouseService = sp.GetRequiredService<UIMouseService>();
                mouseHandlerService.Initialize(rootUIDocument, animationService, uiMouseService);
                return mouseHandlerService;
            });
            // Types without a factory are built by the container through their constructors and
            // are resolved from the registrations here.
            serviceCollection.AddSingleton<IScalingService, ScalingService>();
            serviceCollection.AddSingleton<ITextureOperations, TextureOperations>();
            serviceCollection.AddSingleton<IVisualElementToTextureRenderer>(sp =>
                sp.GetRequiredKeyedService<GameObject>("ViewManager").AddComponent<VisualElementToTextureRenderer>());
            serviceCollection.AddSingleton<IStoryHtmlExporter, StoryHtmlExporter>();

            serviceCollection.AddSingleton<ResourceAnimation>();
            serviceCollection.AddSingleton<UIMouseService>();

            // Registered under its concrete type, so consumers must ask for TooltipController
            // itself.
            serviceCollection.AddSingleton<TooltipController>(sp =>
            {
                var tooltipControllerObject = sp.GetRequiredKeyedService<GameObject>("ViewManager");
                var animationService = sp.GetRequiredService<IAnimationService>();
                // The controller is added only after the animation service is resolved. Both
                // components end up on the shared ViewManager object.
                var tooltipController = tooltipControllerObject.AddComponent<TooltipController>();
                tooltipController.Initialize(animationService);
                return tooltipController;
            });
            serviceCollection.AddSingleton<CardTooltipControl>();
            serviceCollection.AddSingleton<TextTooltipControl>();

            serviceCollection.AddSingleton<IViewParameters, ViewParameters>();
            serviceCollection.AddSingleton<IViewService, ViewService>();
        }

        /// <summary>
        /// Call this once, after the provider has been built from RegisterServices, and only when
        /// the scene objects named above exist.
        /// </summary>
        public static void InitializeServices(IServiceProvider serviceProvider)
        {
            // Stored first so that GetService works for any code reached while the services below
            // are resolved.
            ServiceProvider = serviceProvider;
            var tooltipController = serviceProvider.GetRequiredService<TooltipController>();
            var textTooltipControl = serviceProvider.GetRequiredService<TextTooltipControl>();
            var cardTooltipControl = serviceProvider.GetRequiredService<CardTooltipControl>();
            // Both tooltip controls are registered with the controller before their roots are
            // attached to the UI below.
            tooltipController.RegisterTooltip(textTooltipControl);
            tooltipController.RegisterTooltip(cardTooltipControl);

            // Resolving this also adds the stylesheet if nothing has created the document yet.
            var uiDocument = serviceProvider.GetRequiredKeyedService<UIDocument>(
                "Root UI Document");

            var gameControl = serviceProvider.GetRequiredService<GameControl>();
            var storyWindowControl = serviceProvider.GetRequiredService<StoryWindowControl>();
            var bugReportingControl = serviceProvider.GetRequiredService<BugReportingControl>();
            var contextOptionsControl = serviceProvider.GetRequiredService<ContextOptionsControl>();
            var statusMessagesControl = serviceProvider.GetRequiredService<StatusMessagesControl>();
            var consoleControl = serviceProvider.GetRequiredService<ConsoleControl>();
            var messageBoxControl = serviceProvider.GetRequiredService<MessageBoxControl>();

            // UI Toolkit draws later children on top of earlier ones. The game view is added first
            // and sits at the bottom, and each later root draws above it.
            uiDocument.rootVisualElement.Add(gameControl.Root);
            uiDocument.rootVisualElement.Add(storyWindowControl.Root);
            uiDocument.rootVisualElement.Add(bugReportingControl.Root);
            uiDocument.rootVisualElement.Add(contextOptionsControl.Root);
            uiDocument.rootVisualElement.Add(consoleControl.Root);
            uiDocument.rootVisualElement.Add(messageBoxControl.Root);
            uiDocument.rootVisualElement.Add(statusMessagesControl.Root);
            // The tooltips are added last, so they draw above the message box, the status messages
            // and every other window.
            uiDocument.rootVisualElement.Add(textTooltipControl.Root);
            uiDocument.rootVisualElement.Add(cardTooltipControl.Root);
        }

        /// <summary>
        /// Resolves from the stored provider. GetRequiredService throws when T has no registration,
        /// and resolution fails before InitializeServices has set the provider.
        /// </summary>
        public static T GetService<T>()
        {
            return ServiceProvider.GetRequiredService<T>();
        }
    }
}
