/*
 * Acts as the single point of contact between game logic and the Unity view: it holds the board,
 * camera, image and texture caches and the window controls, and re-raises their UI events as its
 * own so callers subscribe in one place. The constructor hides the board and HUD and wires the
 * controls' events to matching service events, mostly through null-conditional invocation so an
 * event with no subscribers is skipped. Update caches card images, rebuilds board textures from
 * each cell's location, condition and tokens, and only then pushes the new ViewState to the HUD,
 * board and windows. The other methods show, hide, highlight or animate single controls by
 * forwarding to them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.View.Animation;
using Telmetra.Thronedream.View.Board;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.State;
using Telmetra.Thronedream.ViewModel.StateChanges;
using UnityEngine;

namespace Telmetra.Thronedream.View
{
    // ReSharper disable once ClassNeverInstantiated.Global : Configured by DI at startup
    internal class ViewService : IViewService
    {
        // Event sources
        private readonly GameControl GameControl;

        /// <summary>
        /// Window controls whose events are forwarded below and which the Show, Hide and Update
        /// methods drive.
        /// </summary>
        private readonly ThreatCardPlayedControl ThreatCardPlayedControl;
        private readonly EventWindowControl EventWindowControl;
        private readonly HandControl HandControl;
        private readonly GlobalConditionsControl GlobalConditionsControl;
        private readonly DemoCardsWindowControl DemoCardsWindowControl;
        private readonly DraftWindowControl DraftWindowControl;
        private readonly StoryContinuationWindowControl StoryContinuationWindowControl;

        /// <summary>
        /// Raises minimize, confirm, damage modification and card-effect hover events; it is shown
        /// either directly or with a grow animation starting at a board cell.
        /// </summary>
        private readonly CombatWindowControl CombatWindowControl;

        /// <summary>
        /// Displays a list of string options and reports the clicked option by index.
        /// </summary>
        private readonly ContextOptionsControl ContextOptionsControl;
        /// <summary>
        /// Its visibility backs IsShowingSmallEvent, and HideSmallEventView hides it.
        /// </summary>
        private readonly SmallEventControl SmallEventControl;

        /// <summary>
        /// Only hidden from this class, through HideIntroWindow.
        /// </summary>
        private readonly IntroWindowControl IntroWindowControl;

        /// <summary>
        /// Shown with an optional grow animation whose start point comes from the draft window or
        /// the screen centre.
        /// </summary>
        private readonly RenameCardWindowControl RenameCardWindowControl;

        private readonly IAudioService AudioService;

        /// <summary>
        /// Owns cell visuals, maps a BoardPos to a world point, and raises card and cell pointer
        /// events.
        /// </summary>
        private readonly IBoardController BoardController;
        /// <summary>
        /// Used to focus on board positions and to turn world points into logical raster positions
        /// that serve as animation start points.
        /// </summary>
        private readonly ICameraController CameraController;

        /// <summary>
        /// Update awaits CacheAll on this cache before any board texture is built.
        /// </summary>
        private readonly IImageCache ImageCache;
        /// <summary>
        /// Cleared by Reset and refreshed by Update from each cell's location, condition and token
        /// views.
        /// </summary>
        private readonly IBoardTextureCache BoardTextureCache;

        /// <summary>
        /// ShowViewStateChangeAsync hands each view state change to this service and returns its
        /// task.
        /// </summary>
        private readonly IChangeHandlerService ChangeHandlerService;

        /// <summary>
        /// Supplies animation durations; both the combat and rename window animations read the
        /// combat window opening duration.
        /// </summary>
        private readonly IViewParameters ViewParameters;
        /// <summary>
        /// Its logical screen size gives the centre point for the rename window animation when no
        /// drafted card is given.
        /// </summary>
        private readonly IScalingService ScalingService;

        /// <summary>
        /// The events below are raised by the handlers attached in the constructor and carry the
        /// control's arguments through unchanged.
        /// </summary>
        public event System.Action BugReportRequested;

        public event System.Action BackToMainMenuRequested;
        public event System.Action UndoRequested;

        public event System.Action StoryRequested;

        public event System.Action GenerationConfigureRequested;

        public event System.Action TopupRequested;

        public event System.Action PrimaryActionClicked;
        public event System.Action SecondaryActionClicked;

        public event System.Action StoryContinuationWindowMinimized;
        /// <summary>
        /// Carries the index reported by the story continuation window.
        /// </summary>
        public event System.Action<int> StoryContinuationChosenByIndex;

        public event System.Action EventWindowMinimized;
        public event System.Action EventContinueButtonClicked;

        public event System.Action EmptySpaceClicked;

        /// <summary>
        /// Fed by the hand, the global conditions and the board, so a subscriber cannot tell from
        /// this event alone where the click came from.
        /// </summary>
        public event System.Action<CardView> CardClicked;

        public event System.Action<CardView> OnHandCardMouseEnter;
        public event System.Action<CardView> OnHandCardMouseExit;

        public event System.Action<CardView> OnActiveConditionsCardMouseEnter;
        public event System.Action<CardView> OnActiveConditionsCardMouseExit;

        public event System.Action<CardView> OnBoardCardMouseEnter;
        public event System.Action<CardView> OnBoardCardMouseExit;

        public event System.Action<CardView> OnThreatCardPlayedMouseEnter;
        public event System.Action<CardView> OnThreatCardPlayedMouseExit;

        public event System.Action<CardView> OnCombatWindowCardMouseEnter;
        public event System.Action<CardView> OnCombatWindowCardMouseExit;

        /// <summary>
        /// Cell pointer events carry the BoardPos reported by the board controller.
        /// </summary>
        public event System.Action<BoardPos> OnCellMouseEnter;
        public event System.Action<BoardPos> OnCellMouseExit;
        public event System.Action<BoardPos> OnCellMouseDown;


        /// <summary>
        /// Carries the card and the integer reported by the combat window for a damage modification
        /// click.
        /// </summary>
        public event System.Action<CardView, int> OnDamageModificationClicked;

        public event System.Action CombatWindowMinimized;
        public event System.Action OnCombatConfirmed;

        /// <summary>
        /// Carries the index reported by the context options control.
        /// </summary>
        public event System.Action<int> OnContextOptionClicked;
        public event System.Action OnContextOptionsClosed;

        public event System.Action OnThreatActionPlayedOkButtonClicked;

        public event System.Action OnSmallEventOkButtonClicked;

        /// <summary>
        /// Carries the name string confirmed in the rename window.
        /// </summary>
        public event System.Action<string> OnNameConfirmed;
        public event System.Action<bool> OnSetRenamingCharactersEnabled;
        public event System.Action OnRenameCardWindowMinimized;

        /// <summary>
        /// Raised from the alternate continuation, story continuation and threat card windows, but
        /// only for story elements that have a CardView, and also from combat window card effects.
        /// </summary>
        public event System.Action<CardView> OnCardStoryElementMouseEntered;
        public event System.Action<CardView> OnCardStoryElementMouseExited;


        /// <summary>
        /// Reads the small event control directly, so it reflects the control's current visibility
        /// rather than a flag kept here.
        /// </summary>
        public bool IsShowingSmallEvent => SmallEventControl.IsVisible;

        /// <summary>
        /// Built by dependency injection; the alternate continuation window is used only for its
        /// hover subscriptions and is not kept in a field.
        /// </summary>
        public ViewService(
            GameControl gameControl,
            ThreatCardPlayedControl threatActionPlayedControl,
            EventWindowControl eventWindowControl,
            HandControl handControl,
            GlobalConditionsControl globalConditionsControl,
            DemoCardsWindowControl demoCardsWindowControl,
            DraftWindowControl draftWindowControl,
            StoryContinuationWindowControl storyContinuationWindowControl,
            AlternateContinuationWindowControl alternateContinuationWindowControl,
            CombatWindowControl combatWindowControl,
            ContextOptionsControl contextOptionsControl,
            SmallEventControl smallEventControl,
            IntroWindowControl introWindowControl,
            RenameCardWindowControl renameCardWindowControl,
            IAudioService audioService,
            IViewParameters viewParameters,
            IScalingService scalingService,
            IBoardController boardController,
            ICameraController cameraController,
            IImageCache imageCache,
            IBoardTextureCache boardTextureCache,
            IChangeHandlerService changeHandlerService)
        {
            this.GameControl = gameControl;

            this.ThreatCardPlayedControl = threatActionPlayedControl;
            this.EventWindowControl = eventWindowControl;
            this.HandControl = handControl;
            this.GlobalConditionsControl = globalConditionsControl;
            this.DemoCardsWindowControl = demoCardsWindowControl;
            this.DraftWindowControl = draftWindowControl;
            this.StoryContinuationWindowControl = storyContinuationWindowControl;
            this.CombatWindowControl = combatWindowControl;
            this.ContextOptionsControl = contextOptionsControl;
            this.SmallEventControl = smallEventControl;
            this.IntroWindowControl = introWindowControl;
            this.RenameCardWindowControl = renameCardWindowControl;

            this.AudioService = audioService;
            this.ViewParameters = viewParameters;

            this.BoardController = boardController;
            this.CameraController = cameraController;

            this.ImageCache = imageCache;
            this.BoardTextureCache = boardTextureCache;

            this.ChangeHandlerService = changeHandlerService;

            this.ScalingService = scalingService;

            // The board and HUD start hidden and appear only once Show is called.
            this.BoardController.Hide();
            this.GameControl.Hide();

            // Each lambda reads the service event when the control fires, so subscribers added
            // after construction are still notified.
            this.GameControl.PrimaryActionClicked += () =>
                this.PrimaryActionClicked?.Invoke();

            this.GameControl.SecondaryActionClicked += () =>
                this.SecondaryActionClicked?.Invoke();

            this.ThreatCardPlayedControl.OkButtonClicked +=
                () => this.OnThreatActionPlayedOkButtonClicked?.Invoke();

            this.ThreatCardPlayedControl.MouseEntered +=
                card => this.OnThreatCardPlayedMouseEnter?.Invoke(card);

            this.ThreatCardPlayedControl.MouseExited +=
                card => this.OnThreatCardPlayedMouseExit?.Invoke(card);

            this.EventWindowControl.Minimized +=
                () => this.EventWindowMinimized?.Invoke();

            this.EventWindowControl.ContinueButtonClicked +=
                () => this.EventContinueButtonClicked?.Invoke();

            this.HandControl.CardClicked +=
                card => this.CardClicked?.Invoke(card);

            this.HandControl.MouseEntered +=
                card => this.OnHandCardMouseEnter?.Invoke(card);

            this.HandControl.MouseExited +=
                card => this.OnHandCardMouseExit?.Invoke(card);

            this.GlobalConditionsControl.MouseEntered +=
                card => this.OnActiveConditionsCardMouseEnter?.Invoke(card);

            this.GlobalConditionsControl.MouseExited +=
                card => this.OnActiveConditionsCardMouseExit?.Invoke(card);

            // Clicks on global condition cards reuse CardClicked, the same event the hand and
            // board raise.
            this.GlobalConditionsControl.CardClicked +=
                card => this.CardClicked?.Invoke(card);

            this.StoryContinuationWindowControl.Minimized +=
                () => this.StoryContinuationWindowMinimized?.Invoke();

            this.StoryContinuationWindowControl.StoryContinuationChosenByIndex +=
                index => this.StoryContinuationChosenByIndex?.Invoke(index);

            this.BoardController.EmptySpaceClicked +=
                () => this.EmptySpaceClicked?.Invoke();

            this.BoardController.CardClicked +=
                card => this.CardClicked?.Invoke(card);

            this.BoardController.OnCardMouseEnter +=
                card => this.OnBoardCardMouseEnter?.Invoke(card);

            this.BoardController.OnCardMouseExit +=
                card => this.OnBoardCardMouseExit?.Invoke(card);

            this.BoardController.OnCellMouseEnter +=
                cell => this.OnCellMouseEnter?.Invoke(cell);

            this.BoardController.OnCellMouseExit +=
                cell => this.OnCellMouseExit?.Invoke(cell);

            this.BoardController.OnCellMouseDown += cell => OnCellMouseDown?.Invoke(cell);

            this.GameControl.BackToMenuClicked +=
                () => this.BackToMainMenuRequested();

            this.GameControl.UndoClicked +=
                () => this.UndoRequested?.Invoke();

            this.GameControl.BugReportClicked +=
                () => this.BugReportRequested?.Invoke();

            this.GameControl.StoryClicked += () => this.StoryRequested?.Invoke();

            this.GameControl.GenerationConfigureClicked +=
                () => this.GenerationConfigureRequested?.Invoke();

            this.GameControl.TopupActionClicked += () => this.TopupRequested?.Invoke();

            this.CombatWindowControl.Minimized +=
                () => this.CombatWindowMinimized?.Invoke();

            this.CombatWindowControl.DamageModificationClicked +=
                (c, d) => this.OnDamageModificationClicked?.Invoke(c, d);

            this.CombatWindowControl.ConfirmButtonClicked +=
                () => this.OnCombatConfirmed.Invoke();

            this.CombatWindowControl.MouseEntered +=
                card => OnCombatWindowCardMouseEnter?.Invoke(card);

            this.CombatWindowControl.MouseExited +=
                card => OnCombatWindowCardMouseExit?.Invoke(card);

            this.ContextOptionsControl.OnOptionClicked +=
                index => this.OnContextOptionClicked?.Invoke(index);

            this.ContextOptionsControl.OnOptionsClosed +=
                () => this.OnContextOptionsClosed?.Invoke();

            smallEventControl.OnOkButtonClicked +=
                () => this.OnSmallEventOkButtonClicked?.Invoke();

            renameCardWindowControl.NameConfirmed +=
                name => this.OnNameConfirmed?.Invoke(name);

            renameCardWindowControl.RenamingCharactersEnabled +=
                enabled => this.OnSetRenamingCharactersEnabled?.Invoke(enabled);

            renameCardWindowControl.Minimized +=
                () => this.OnRenameCardWindowMinimized?.Invoke();

            // Story elements without a CardView are dropped here, so subscribers always receive a
            // card.
            alternateContinuationWindowControl.StoryElementMouseEntered +=
                se => { if (se.CardView != null) OnCardStoryElementMouseEntered?.Invoke(se.CardView); };

            alternateContinuationWindowControl.StoryElementMouseExited +=
                se => { if (se.CardView != null) OnCardStoryElementMouseExited?.Invoke(se.CardView); };

            storyContinuationWindowControl.StoryElementMouseEntered +=
                se => { if (se.CardView != null) OnCardStoryElementMouseEntered?.Invoke(se.CardView); };

            storyContinuationWindowControl.StoryElementMouseExited +=
                se => { if (se.CardView != null) OnCardStoryElementMouseExited?.Invoke(se.CardView); };

            threatActionPlayedControl.StoryElementMouseEntered +=
                se => { if (se.CardView != null) OnCardStoryElementMouseEntered?.Invoke(se.CardView); };

            threatActionPlayedControl.StoryElementMouseExited +=
                se => { if (se.CardView != null) OnCardStoryElementMouseExited?.Invoke(se.CardView); };

            // Combat card effects already pass a CardView, so no null filter is applied to them.
            combatWindowControl.CardEffectMouseEntered +=
                card => OnCardStoryElementMouseEntered?.Invoke(card);

            combatWindowControl.CardEffectMouseExited +=
                card => OnCardStoryElementMouseExited?.Invoke(card);
        }
        /// <summary>
        /// Shows the board and HUD together; other windows keep their own visibility.
        /// </summary>
        public void Show()
        {
            this.BoardController.Show();
            this.GameControl.Show();
        }

        /// <summary>
        /// Hides the board and HUD; other windows are left as they are.
        /// </summary>
        public void Hide()
        {
            this.BoardController.Hide();
            this.GameControl.Hide();
        }

        /// <summary>
        /// Returns the view to a blank state: the texture cache is cleared before the board is
        /// reset, the HUD is updated with no state, and the primary action, threat card and event
        /// windows are hidden.
        /// </summary>
        public void Reset()
        {
            this.BoardTextureCache.ClearCache();
            this.BoardController.ResetBoard();
            this.GameControl.Update(null);
            this.GameControl.HidePrimaryAction();
            this.ThreatCardPlayedControl.Hide();
            this.EventWindowControl.Hide();
        }

        /// <summary>
        /// The steps run in a fixed order (images, then board textures, then controls) so that
        /// controls are updated only after the images and textures they draw from are ready;
        /// viewState must not be null because its properties are read at once.
        /// </summary>
        public async Task Update(ViewState viewState)
        {
            // Cache all card images loaded from disk before Update continues
            await this.ImageCache.CacheAll(viewState.UsedImageFilePaths);


            // One background pair is collected per cell that has a location, plus every token from
            // every non-null cell; for example, a 2×2 board with one null cell, two cells with
            // locations holding two tokens each, and one cell without a location holding one token
            // gives two pairs and five tokens.
            var backgroundHelpers = new List<(CardView Card, CardView Condition)>();
            var cellTokens = new List<CardView>();
            for (var i = 0; i < viewState.BoardView.Rows; i++)
            {
                for (var j = 0; j < viewState.BoardView.Columns; j++)
                {
                    // A null cell adds neither tokens nor a background.
                    var cellView = viewState.BoardView[i, j];
                    if (cellView == null)
                        continue;

                    // Tokens are collected before the location check, so tokens on a cell without
                    // a location still get textures.
                    cellTokens.AddRange(cellView.Tokens);

                    if (cellView.Location == null)
                    {
                        continue;
                    }

                    backgroundHelpers.Add((cellView.Location.CardView, cellView.Location.ConditionView));
                }
            }

            // Awaited so that UpdateBoard below draws from the refreshed textures.
            await BoardTextureCache.RefreshCacheAsync(backgroundHelpers, cellTokens);

            this.GameControl.Update(viewState);

            this.BoardController.UpdateBoard(viewState);

            // Update windows
            this.DraftWindowControl.Update(viewState.DraftView);
            // The story continuation window is fed the state's EventView, while the draft and
            // combat windows get their own views.
            this.StoryContinuationWindowControl.Update(viewState.EventView);
            this.CombatWindowControl.Update(viewState.CombatDamageView);
        }

        /// <summary>
        /// Forwards the credit count to the HUD.
        /// </summary>
        public void UpdateAvailableCredits(int credits)
        {
            this.GameControl.UpdateAvailableCredits(credits);
        }

        /// <summary>
        /// Forwards the generation config and per-turn cost estimates to the HUD.
        /// </summary>
        public void UpdateCosts(GenerationConfig config, IReadOnlyList<EstimatedCost> turnCosts)
        {
            this.GameControl.UpdateCosts(config, turnCosts);
        }

        /// <summary>
        /// The spinner is always hidden first; an empty button text hides the button, a null
        /// caption becomes "Click to Continue" while an empty caption hides the label, and a null
        /// or empty secondary text hides the secondary button. For example, ("Next", null) shows a
        /// "Next" button with the default caption and no secondary button.
        /// </summary>
        public void ShowPrimaryAction(string buttonText,
            string captionText,
            string secondaryButtonText = null)
        {
            this.GameControl.HideGeneratingSpinner();
            if (string.IsNullOrEmpty(buttonText))
                this.GameControl.HidePrimaryActionButton();
            else
            {
                this.GameControl.ShowPrimaryActionButton();
                this.GameControl.SetPrimaryActionButtonText(buttonText);
            }

            // Only null takes the default caption, so passing an empty string is how a caller
            // removes the label.
            if (captionText == null)
                captionText = "Click to Continue";

            if (string.IsNullOrEmpty(captionText))
                this.GameControl.HidePrimaryActionLabel();
            else
            {
                this.GameControl.ShowPrimaryActionLabel();
                this.GameControl.SetPrimaryActionLabelText(captionText);
            }

            // Returns early so the secondary button's text is set only when it is shown.
            if (string.IsNullOrEmpty(secondaryButtonText))
            {
                this.GameControl.HideSecondaryActionButton();
                return;
            }

            this.GameControl.ShowSecondaryActionButton();
            this.GameControl.SetSecondaryActionButtonText(secondaryButtonText);
        }

        /// <summary>
        /// Hides the button, the label and the spinner one by one before hiding the primary action
        /// itself.
        /// </summary>
        public void HidePrimaryAction()
        {
            this.GameControl.HidePrimaryActionButton();
            this.GameControl.HidePrimaryActionLabel();
            this.GameControl.HideGeneratingSpinner();
            this.GameControl.HidePrimaryAction();
        }

        /// <summary>
        /// Puts the spinner in place of the primary button and label; the secondary button is left
        /// as it is.
        /// </summary>
        public void ShowGeneratingSpinner()
        {
            this.GameControl.HidePrimaryActionButton();
            this.GameControl.HidePrimaryActionLabel();
            this.GameControl.ShowGeneratingSpinner();
        }

        public void ShowPortraitAndMetrics()
        {
            this.GameControl.ShowPortraitAndMetrics();
        }

        public void HidePortraitAndMetrics()
        {
            this.GameControl.HidePortraitAndMetrics();
        }

        public void ShowStoryContinuationWindow()
        {
            this.StoryContinuationWindowControl.Show();
        }

        public void HideStoryContinuationWindow()
        {
            this.StoryContinuationWindowControl.Hide();
        }

        /// <summary>
        /// The window is shown first and then filled with the event and the continue button flag.
        /// </summary>
        public void ShowEventWindow(EventView eventView, bool showContinueButton)
        {
            EventWindowControl.Show();
            EventWindowControl.Update(eventView, showContinueButton);
        }

        public void HideEventWindow()
        {
            EventWindowControl.Hide();
        }

        /// <summary>
        /// Hand cards are highlighted by card ID on three separate layers (card, image overlay,
        /// dependency link), and each layer has its own clear method.
        /// </summary>
        public void HighlightCardInHand(int cardID, Color color) => HandControl.UpdateCardHighlight(cardID, color);
        public void ClearHandHighlights() => HandControl.ClearHandHighlights();

        public void HighlightCardInHandImageOverlay(int cardID, Color color) => HandControl.UpdateCardImageOverlayHighlight(cardID, color);
        public void ClearHandImageOverlayHighlights() => HandControl.ClearHandImageOverlayHighlights();

        public void HighlightCardInHandDependency(int cardID, Color color) => HandControl.HighlightDependencyLink(cardID, color);
        public void ClearHandDependencyHighlights() => HandControl.ClearDependencyLinkHighlights();

        /// <summary>
        /// Active condition cards use the same three highlight layers as the hand, each keyed by
        /// card ID.
        /// </summary>
        public void HighlightCardInActiveConditions(int cardID, Color color) => GlobalConditionsControl.UpdateCardHighlight(cardID, color);

        public void ClearActiveConditionsHighlights() => GlobalConditionsControl.ClearHighlights();

        public void HighlightCardInActiveConditionsImageOverlay(int cardID, Color color) => GlobalConditionsControl.UpdateCardImageOverlayHighlight(cardID, color);

        public void ClearActiveConditionsImageOverlayHighlights() => GlobalConditionsControl.ClearImageOverlayHighlights();

        public void HighlightCardInActiveConditionsDependency(int cardID, Color color) => GlobalConditionsControl.HighlightDependencyLink(cardID, color);

        public void ClearActiveConditionsDependencyHighlights() => GlobalConditionsControl.ClearDependencyLinkHighlights();

        /// <summary>
        /// Board highlights are addressed by cell position; the location, condition and token
        /// variants highlight those parts of the cell, and tokens are also picked by card ID.
        /// </summary>
        public void HighlightCell(BoardPos pos, Color color)
        {
            this.BoardController.HighlightCell(pos, color);
        }

        public void HighlightCellLocation(BoardPos pos, Color color)
        {
            this.BoardController.HighlightCellLocation(pos, color);
        }

        public void HighlightCellCondition(BoardPos pos, Color color)
        {
            this.BoardController.HighlightCellCondition(pos, color);
        }

        public void HighlightCellToken(BoardPos pos, int cardID, Color color)
        {
            this.BoardController.HighlightCellToken(pos, cardID, color);
        }

        /// <summary>
        /// Changes material colors rather than highlights, so these are undone by the material
        /// color reset methods and not by ClearCellAndTokenHighlights.
        /// </summary>
        public void UpdateCellTokenMaterialColor(BoardPos pos, int cardID, Color color)
        {
            this.BoardController.UpdateCellTokenMaterialColor(pos, cardID, color);
        }

        public void UpdateCellLocationMaterialColor(BoardPos pos, Color color)
        {
            this.BoardController.UpdateCellLocationMaterialColor(pos, color);
        }
        public void UpdateCellConditionMaterialColor(BoardPos pos, Color color)
        {
            this.BoardController.UpdateCellConditionMaterialColor(pos, color);
        }

        public void ClearCellAndTokenHighlights()
        {
            this.BoardController.ClearCellAndTokenHighlights();
        }

        public void ResetCellTokenMaterialColors()
        {
            this.BoardController.ResetCellMaterialColors();
        }

        public void ResetCellMaterialColors()
        {
            this.BoardController.ResetCellMaterialColors();
        }

        /// <summary>
        /// Each position becomes a world point through the board controller, and the camera
        /// controller gets the whole set to face their centroid; the returned task is the camera's
        /// own.
        /// </summary>
        public Task FocusCameraOnMidpoint(params BoardPos[] boardPosition)
        {
            var midPoints = boardPosition
                .Select(p => this.BoardController.GetWorldPoint(p))
                .ToArray();

            return CameraController.MoveCameraToFaceCentroidIfNotInBoardViewAsync(midPoints);
        }

        public void ShowCombatWindow()
        {
            CombatWindowControl.Show();
        }

        /// <summary>
        /// The camera move is started but not awaited, so it runs while the window grows; the
        /// animation starts at the combat cell's world point projected to logical raster
        /// coordinates, and the returned task follows the animation and honours the token.
        /// </summary>
        public Task AnimateShowCombatWindowAsync(BoardPos combatPos, CancellationToken token)
        {
            this.FocusCameraOnMidpoint(combatPos);

            var midpoint = this.BoardController
                .GetWorldPoint(combatPos);

            var spawn = this.CameraController
                .GetLogicalRasterPos(midpoint);

            this.CombatWindowControl.Show();

            return this.CombatWindowControl.AnimateWindowResizingFromPoint(spawn,
                this.ViewParameters.Animation_CombatWindowOpening_Duration,
                token);
        }

        public void HideCombatWindow()
        {
            this.CombatWindowControl.Hide();
        }

        /// <summary>
        /// Forwards the option texts; a later click is reported through OnContextOptionClicked as
        /// an index.
        /// </summary>
        public void ShowContextOptions(IReadOnlyList<string> options)
        {
            this.ContextOptionsControl.ShowOptions(options);
        }

        /// <summary>
        /// The control is shown first and then filled with the card and the small event view.
        /// </summary>
        public void ShowThreatActionPlayed(CardView card,
            SmallEventView smallEvent)
        {
            this.ThreatCardPlayedControl.Show();
            this.ThreatCardPlayedControl.Update(card, smallEvent);
        }

        public void HideThreatActionPlayed()
        {
            this.ThreatCardPlayedControl.Hide();
        }

        /// <summary>
        /// Delegates to the change handler, so the returned task ends when that handler finishes
        /// with the change.
        /// </summary>
        public Task ShowViewStateChangeAsync(IViewStateChange change)
        => this.ChangeHandlerService.Handle(change);

        public void HideSmallEventView()
        => this.SmallEventControl.Hide();

        /// <summary>
        /// Shows the demo cards window and then fills it with the given cards.
        /// </summary>
        public void ShowDemoCardsWindow(IReadOnlyList<CardView> cards)
        {
            this.DemoCardsWindowControl.Show();
            this.DemoCardsWindowControl.Update(cards);
        }

        public void HideIntroWindow() => this.IntroWindowControl.Hide();

        /// <summary>
        /// The window is shown and filled before any animation. With animate set, a draftedCardIdx
        /// of -1 starts the animation at the logical screen centre (e.g. 1920×1080 gives (960,
        /// 540)), and any other index starts it at that drafted card's location in the draft
        /// window.
        /// </summary>
        public void ShowRenameCardWindow(
            CardView card,
            string name,
            bool isRenamingEnabled,
            bool animate=false,
            int draftedCardIdx=-1)
        {
            this.RenameCardWindowControl.Show();
            this.RenameCardWindowControl.Update(card, name, isRenamingEnabled);

            if (animate)
			{
                Vector2 spawn = draftedCardIdx == -1
                    ? new Vector2(this.ScalingService.LogicalScreen.x / 2f,
                    this.ScalingService.LogicalScreen.y / 2f)
                    : DraftWindowControl.GetCardLocation(draftedCardIdx);

                // The animation task is not awaited, so the method returns at once; a new
                // CancellationToken() can never be cancelled, so the animation always runs for the
                // full duration.
                RenameCardWindowControl.AnimateWindowResizingFromPoint(spawn,
                    this.ViewParameters.Animation_CombatWindowOpening_Duration,
                    new CancellationToken());
            }
        }
        /// <summary>
        /// Only hides the rename window; the card and name it was given are not cleared here.
        /// </summary>
        public void HideRenameCardWindow() => this.RenameCardWindowControl.Hide();

    }
}
