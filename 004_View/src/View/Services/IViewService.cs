using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.ViewModel.State;
using Telmetra.Thronedream.ViewModel.StateChanges;

namespace Telmetra.Thronedream.View
{
    /// <summary>
    /// The interface for the service that manages the main UI and handles all its reactions and animations.
    /// </summary>
    public interface IViewService
    {
        #region Status

        /// <summary>
        /// Returns wether a small event view is currently being shown.
        /// </summary>
        bool IsShowingSmallEvent { get; }

        #endregion 

        #region Enter and Exit

        /// <summary>
        /// Triggered when a bug report is requested.
        /// </summary>
        event Action BugReportRequested;

        /// <summary>
        /// Triggered when Main Menu back option is pressed.
        /// </summary>
        event Action BackToMainMenuRequested;

        /// <summary>
        /// Triggered when the undo button is pressed.
        /// </summary>
        event Action UndoRequested;

        /// <summary>
        /// Triggered when the story button is pressed.
        /// </summary>
        event Action StoryRequested;

        /// <summary>
        /// Triggered when the generation configuration option is selected.
        /// </summary>
        event Action GenerationConfigureRequested;

        /// <summary>
        /// Triggered when new credits are bought.
        /// </summary>
        event Action TopupRequested;

        /// <summary>
        /// Invoked when the player clicks the first action button in the UI, which could be share,
        /// start campaign, or opt-generate card.
        /// </summary>
        event Action PrimaryActionClicked;

        /// <summary>
        /// Invoked when the player clicks on the secondary action button.
        /// </summary>
        public event Action SecondaryActionClicked;

        #endregion

        #region Story Continuation Window

        /// <summary>
        /// Invoked when the player clicks the minimize button on the story continuation window.
        /// </summary>
        event Action StoryContinuationWindowMinimized;

        /// <summary>
        /// Invoked when the player clicks one of the choices on the story continuation window.
        /// </summary>
        event Action<int> StoryContinuationChosenByIndex;

        #endregion

        #region Event Window

        /// <summary>
        /// Invoked when the player clicks on the minimize button on the Event Window
        /// </summary>
        event Action EventWindowMinimized;

        /// <summary>
        /// Invoked when the player clicks the continue button on the Event Window
        /// </summary>
        event Action EventContinueButtonClicked;

        #endregion

        #region Board Actions

        /// <summary>
        /// Invoked when the player clicks on a space that is not a card.
        /// </summary>
        event Action EmptySpaceClicked;

        /// <summary>
        /// Invoked when the player clicks a card.
        /// </summary>
        event Action<CardView> CardClicked;

        /// <summary>
        /// Invoked when the player hovers their mouse over a card in their hand.
        /// </summary>
        event Action<CardView> OnHandCardMouseEnter;

        /// <summary>
        /// Invoked when the player hovers their mouse off a card in their hand.
        /// </summary>
        event Action<CardView> OnHandCardMouseExit;

        /// <summary>
        /// Invoked when the player hovers their mouse over a card in the active conditions frame.
        /// </summary>
        event Action<CardView> OnActiveConditionsCardMouseEnter;

        /// <summary>
        /// Invoked when the player hovers their mouse off a card in the active conditions frame.
        /// </summary>
        event Action<CardView> OnActiveConditionsCardMouseExit;

        /// <summary>
        /// Invoked when the player hovers their mouse over a card on the board (location/token).
        /// </summary>
        event Action<CardView> OnBoardCardMouseEnter;

        /// <summary>
        /// Invoked when the player hovers their mouse off a card on the board (location/token).
        /// </summary>
        event Action<CardView> OnBoardCardMouseExit;

        /// <summary>
        /// Invoked when the player hovers their mouse over a card on the threat played frame.
        /// </summary>
        event Action<CardView> OnThreatCardPlayedMouseEnter;

        /// <summary>
        /// Invoked when the player hovers their mouse off a card on the threat played frame.
        /// </summary>
        event Action<CardView> OnThreatCardPlayedMouseExit;

        /// <summary>
        /// Invoked when the player hovers their mouse over a card on the combat window.
        /// </summary>
        event Action<CardView> OnCombatWindowCardMouseEnter;

        /// <summary>
        /// Invoked when the player hovers their mouse off a card on the combat window.
        /// </summary>
        event Action<CardView> OnCombatWindowCardMouseExit;

        /// <summary>
        /// Invoked when the player hovers their mouse over a cell (location/condition/token)
        /// </summary>
        event Action<BoardPos> OnCellMouseEnter;

        /// <summary>
        /// Invoked when the player hovers their mouse off a cell (location/condition/token)
        /// </summary>
        event Action<BoardPos> OnCellMouseExit;

        /// <summary>
        /// Invoked when the player clicks down a board cell.
        /// </summary>
        event Action<BoardPos> OnCellMouseDown;

        /// <summary>
        /// Invoked when the player clicks on the damage number of a card in the combat window
        /// </summary>
        event Action<CardView, int> OnDamageModificationClicked;

        #endregion

        #region Combat Window Actions

        /// <summary>
        /// Invoked when the player clicks the minimize button in the combat window.
        /// </summary>
        event Action CombatWindowMinimized;

        /// <summary>
        /// Invoked when the player clicks the confirm button in the combat window.
        /// </summary>
        event Action OnCombatConfirmed;

        #endregion

        #region Context Options

        /// <summary>
        /// Invoked when player clicks a context option, receiving the option value (corresponding to the option index).
        /// </summary>
        event Action<int> OnContextOptionClicked;

        /// <summary>
        /// Invoked when the player closes the context options without picking one.
        /// </summary>
        event Action OnContextOptionsClosed;

        #endregion

        #region Small events

        /// <summary>
        /// Invoked when the player clicks Ok at the threat played over board or condition window.
        /// </summary>
        event Action OnThreatActionPlayedOkButtonClicked;

        /// <summary>
        /// Invoked when the player clicks Ok at the small event window.
        /// </summary>
        event Action OnSmallEventOkButtonClicked;

        #endregion

        #region Concept pick actions

        /// <summary>
        /// Invoked when names were confirmed by the player.
        /// </summary>
        event Action<string> OnNameConfirmed;

        /// <summary>
        /// Invoked when renaming is  re-enabled / disabled.
        /// </summary>
        event Action<bool> OnSetRenamingCharactersEnabled;

        /// <summary>
        /// Invoked when the character renaming window is minimized.
        /// </summary>
        event Action OnRenameCardWindowMinimized;

        #endregion 

        #region Story Element Window

        /// <summary>
        /// Invoked when mouse hovers over one of the elements being shown in the side controls.
        /// </summary>
        event Action<CardView> OnCardStoryElementMouseEntered;

        /// <summary>
        /// Invoked when mouse stops hovering over one of the elements being shown in the side controls.
        /// </summary>
        event Action<CardView> OnCardStoryElementMouseExited;

        #endregion

        #region Actions

        /// <summary>
        /// Shows the VisualElement again starting from the hidden state.
        /// </summary>
        void Show();

        /// <summary>
        /// Hides the VisualElement.
        /// </summary>
        void Hide();

        void Reset();

        /// <summary>
        /// Adopts the given ViewState by applying all changes in sequence.
        /// </summary>
        /// <param name="viewState">The state to adopt</param>
        Task Update(ViewState viewState);

        /// <summary>
        /// Updates the amount of credits shown, left, in the respective panel.
        /// </summary>
        /// <param name="credits">The amount of credits</param>
        void UpdateAvailableCredits(int credits);

        /// <summary>
        /// Updates the cost preview on the top bar, to show the player how much they are
        /// about to spend, and which credits generate what. It is assumed the AI has already been configured
        /// with the selected config.
        /// </summary>
        /// <param name="config">The current select configuration. All credits have been set</param>
        /// <param name="turnCosts">The estimated costs for this turn's actions</param>
        void UpdateCosts(GenerationConfig config,
            IReadOnlyList<EstimatedCost> turnCosts);

        /// <summary>
        /// Shows a button on the bottom-right corner of the screen which launches the start
        /// campaign action.
        /// </summary>
        void ShowPrimaryAction(string buttonText, string captionText = null, string secondaryButtonText = null);

        /// <summary>
        /// Hides the primary action button.
        /// </summary>
        void HidePrimaryAction();

        /// <summary>
        /// Shows the generative spinner in the bottom left corner.
        /// </summary>
        void ShowGeneratingSpinner();

        /// <summary>
        /// Makes the Portrait and Metrics panel visible.
        /// </summary>
        void ShowPortraitAndMetrics();

        /// <summary>
        /// Hides the Portrait and Metrics panel.
        /// </summary>
        void HidePortraitAndMetrics();

        /// <summary>
        /// Shows the story continuation window with the current ViewState data.
        /// </summary>
        void ShowStoryContinuationWindow();

        /// <summary>
        /// Hides the story continuation window.
        /// </summary>
        void HideStoryContinuationWindow();

        /// <summary>
        /// Shows the event window with the current ViewState data.
        /// </summary>
        /// <param name="eventView">The state to show on the event window.</param>
        /// <param name="showContinueButton">Wether to show the continue button or not</param>
        void ShowEventWindow(EventView eventView, bool showContinueButton);

        /// <summary>
        /// Hides the Event Window.
        /// </summary>
        void HideEventWindow();

        #endregion

        #region Cards highlights

        /// <summary>
        /// Highlights a card in the hand, if present.
        /// </summary>
        void HighlightCardInHand(int cardID, Color color);

        /// <summary>
        /// Clears all card hand highlights
        /// </summary>
        void ClearHandHighlights();

        /// <summary>
        /// Highlights the image overlay of a card in the hand, if present.
        /// </summary>
        void HighlightCardInHandImageOverlay(int cardID, Color color);

        /// <summary>
        /// Clears all card hand image overlay highlights
        /// </summary>
        void ClearHandImageOverlayHighlights();

        /// <summary>
        /// Highlights the dependency arrow of a card in the hand, if present.
        /// </summary>
        void HighlightCardInHandDependency(int cardID, Color color);

        /// <summary>
        /// Clears all card hand dependency highlights
        /// </summary>
        void ClearHandDependencyHighlights();

        /// <summary>
        /// Highlights a card in the active conditions frame, if present.
        /// </summary>
        void HighlightCardInActiveConditions(int cardID, Color color);

        /// <summary>
        /// Clears all active condition frame card highlights.
        /// </summary>
        void ClearActiveConditionsHighlights();

        /// <summary>
        /// Highlights the image overlay of a card in the active conditions frame, if present.
        /// </summary>
        void HighlightCardInActiveConditionsImageOverlay(int cardID, Color color);

        /// <summary>
        /// Clears all active condition frame card image overlay highlights.
        /// </summary>
        void ClearActiveConditionsImageOverlayHighlights();

        /// <summary>
        /// Highlights the dependency arrow of a card in the active conditions frame, if present.
        /// </summary>
        void HighlightCardInActiveConditionsDependency(int cardID, Color color);

        /// <summary>
        /// Clears all active condition frame card dependency highlights.
        /// </summary>
        void ClearActiveConditionsDependencyHighlights();

        #endregion

        #region Cell highlights

        /// <summary>
        /// Highlights the whole cell at the given pos, if present, applying the given color
        /// </summary>
        void HighlightCell(BoardPos pos, Color color);

        /// <summary>
        /// Highlights the location part of the cell at the given pos, if present, applying the given color
        /// </summary>
        void HighlightCellLocation(BoardPos pos, Color color);

        /// <summary>
        /// Updates the location highlight color
        /// </summary>
        void UpdateCellLocationMaterialColor(BoardPos pos, Color color);

        /// <summary>
        /// Highlights the condition part of the cell at the given pos, if present, applying the given color
        /// </summary>
        void HighlightCellCondition(BoardPos pos, Color color);

        /// <summary>
        /// Updates the condition highlight color
        /// </summary>
        void UpdateCellConditionMaterialColor(BoardPos pos, Color color);

        /// <summary>
        /// Highlights the token at the given pos with the given card ID, if present, applying the given color
        /// </summary>
        void HighlightCellToken(BoardPos pos, int cardID, Color color);

        /// <summary>
        /// Updates the highlight color of the token at the given pos with the given card ID
        /// </summary>
        void UpdateCellTokenMaterialColor(BoardPos pos, int cardID, Color color);

        /// <summary>
        /// Removes all highlights that have been applied to cells and tokens
        /// </summary>
        void ClearCellAndTokenHighlights();

        /// <summary>
        /// Removes all highlight color overrides that have been applied to cells
        /// </summary>
        void ResetCellMaterialColors();

        #endregion

        #region Camera movements

        /// <summary>
        /// Focuses the camera in the centroid of the given points, triggering a camera pan animation if the new focus is not already in view, keeping the current zoom.
        /// </summary>
        /// <param name="boardPosition">The boardPositions to focus the camera on</param>
        Task FocusCameraOnMidpoint(params BoardPos[] boardPosition);

        #endregion

        #region Combat window

        /// <summary>
        /// Shows the combat window.
        /// </summary>
        void ShowCombatWindow();

        /// <summary>
        /// Shows the combat window with an animation that leads to the target cell.
        /// </summary>
        Task AnimateShowCombatWindowAsync(BoardPos combatPos, CancellationToken token = default);

        /// <summary>
        /// Hides the combat window.
        /// </summary>
        void HideCombatWindow();

        #endregion

        #region Context Options

        /// <summary>
        /// Shows the attack options, to determine which attack to use in the combat loop by passing
        /// the attack value to the callback when it is selected.
        /// </summary>
        void ShowContextOptions(IReadOnlyList<string> options);

        #endregion

        #region Small events

        /// <summary>
        /// Shows the window for a threat card played by directly showing it over the condition, or the position, if it has no condition.
        /// </summary>
        /// <param name="card">The played card to show in the frame.</param>
        /// <param name="smallEvent">The small event to show in the window</param>
        void ShowThreatActionPlayed(CardView card, SmallEventView smallEvent);

        /// <summary>
        /// Hides the view action window.
        /// </summary>
        void HideThreatActionPlayed();

        /// <summary>
        /// Shows the window for an view state change.
        /// </summary>
        /// <param name="change">The view state change to show.</param>
        Task ShowViewStateChangeAsync(IViewStateChange change);

        /// <summary>
        /// Hides the window for the small event.
        /// </summary>
        void HideSmallEventView();

        #endregion 

        #region Concept picking

        /// <summary>
        /// Shows the concept pick window with the given concept cards for the player to pick from.
        /// </summary>
        void ShowDemoCardsWindow(IReadOnlyList<CardView> cards);

        /// <summary>
        /// Hides the concept picking controls, returning control to the main board.
        /// </summary>
        void HideIntroWindow();

        /// <summary>
        /// Shows the concept renaming window for blocking dialog windows.
        /// </summary>
        void ShowRenameCardWindow(CardView card, string name, bool isRenamingEnabled, bool animate = false, int draftedCardIdx = -1);

        /// <summary>
        /// Hides the concept renaming window.
        /// </summary>
        void HideRenameCardWindow();

        #endregion
    }
}
