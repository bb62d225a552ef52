/*
 * Runs the game from the controller side: it feeds game actions to the game service, replays each
 * resulting state change through the view, then picks the next interaction state from the game
 * step. View and window events are forwarded through HandleEvent to interaction states kept on a
 * stack, with the last pushed state on top. The game state is held in a shared container, while
 * ViewState, the undo snapshots and the state stack live here. Starting, continuing and undoing
 * each call EndGame first, which uses the IsEndingGame and IsProcessingGameAction flags to unwind
 * any action loop still running. They then reset the view state, push a WaitingState and rebuild
 * the view before going on.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Main.Controller.EventHandlers;
using Telmetra.Thronedream.Main.Controller.States;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Actions;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.StateChanges;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Animation;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.ViewModel;
using Telmetra.Thronedream.ViewModel.State;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Debug = UnityEngine.Debug;
using Logger = Telmetra.Thronedream.Utility.Logger;

namespace Telmetra.Thronedream.Main.Controller
{
    internal partial class ControllerService : IControllerService
    {
        /// <summary>
        /// Static, so one logger instance is shared by every controller.
        /// </summary>
        private static readonly Logger Logger = Logger<ControllerService>.Instance;

        /// <summary>
        /// Read in UpdatePostActionControllerState at the InitialPositionGeneration step; only the
        /// value 1 triggers the extra save.
        /// </summary>
        [ConsoleVarAttribute("UI_SaveAfterIntro", 0, "If set to 1, will generate a save 'after_into.json' just after the game generates the intro, but before it has generated any cards. 1 = save, 0 = do not save.")]
        private class SaveAfterIntroConsoleVar : ConsoleVariableInt { }

        /// <summary>
        /// Read for both the after-intro save and the autosave; the value 1 passes true as the
        /// packaging flag to GameService.Save.
        /// </summary>
        [ConsoleVarAttribute("UI_PackageAutosave", 0, "Determines whether autosaves are packed with all the game's generated images. 1 = packed, 0 = unpacked.")]
        private class PackageAutosaveConsoleVar : ConsoleVariableInt { }
        /// <summary>
        /// Used only when ProcessGameActionAsync hits an unexpected exception, to offer a report
        /// that points at LastSaveFilePath.
        /// </summary>
        private readonly IBugReportingService BugReportingService;
        /// <summary>
        /// Not stored here: reads and writes go through the shared GameStateContainer, so other
        /// holders of that container see the same state.
        /// </summary>
        public GameState GameState
        {
            get => GameStateContainer.GameState;
            private set => GameStateContainer.GameState = value;
        }

        /// <summary>
        /// Immutable list used as a stack whose last element is the current state; each push or pop
        /// replaces the whole list.
        /// </summary>
        private ImmutableList<InteractionState> StateStack = ImmutableList<InteractionState>.Empty;
        /// <summary>
        /// Last view state given to UpdateView or UpdateViewSilent; it is nulled on start, continue
        /// and undo, so the next mapping has no previous view state to build on.
        /// </summary>
        public ViewState ViewState { get; private set; }

        /// <summary>
        /// Set to the loaded file by ContinueGame, to null by StartGame, and to the new file on
        /// each save; the crash report uses it.
        /// </summary>
        public string LastSaveFilePath { get; private set; }
        public event Action BackToMainMenuRequested;

        /// <summary>
        /// Snapshots of GameState taken before actions processed with TrackUndoBeforeAction; Undo
        /// removes and restores the last one.
        /// </summary>
        private readonly List<GameState> UndoStateList = new();

        private readonly IServiceProvider ServiceProvider;

        private readonly IConsoleVariables ConsoleVariables;

        private readonly IUserDataParameters UserDataParameters;

        private readonly IControllerParameters ControllerParameters;

        private readonly IGameService GameService;

        private readonly IViewMappingService ViewMappingService;

        private readonly IStateChangeMappingService StateChangeMappingService;

        private readonly IViewService ViewService;

        private readonly IAnimationService AnimationService;

        /// <summary>
        /// Refreshed after every view update so highlighting matches the new view state.
        /// </summary>
        private readonly CardHighlightingController RelationshipHighlightingController;

        private readonly GameStateContainer GameStateContainer;

        public bool CanUndo => UndoStateList.Count > 0;

        /// <summary>
        /// Top of the stack, or null when no state has been pushed.
        /// </summary>
        private InteractionState CurrentState => StateStack.Count == 0 ? null : StateStack[^1];

        /// <summary>
        /// True while ProcessGameActionAsync runs; EndGame waits for it to become false.
        /// </summary>
        private bool IsProcessingGameAction = false;

        /// <summary>
        /// Set by EndGame; the action loop checks it after each await and throws
        /// OperationCanceledException, which that loop then swallows.
        /// </summary>
        private bool IsEndingGame = false;

        /// <summary>
        /// Set only by the small event OK button; the state-change loop polls it while a history
        /// text change with a card is shown.
        /// </summary>
        private bool HasUserClickedOkOnSmallEvent = false;

        /// <summary>
        /// Each lambda forwards a view event to HandleEvent with a handler interface type,
        /// converting view card IDs to model cards with cardService against GameState as it is when
        /// the event fires.
        /// </summary>
        public ControllerService(IServiceProvider serviceProvider, IConsoleVariables consoleVariables, IBugReportingService bugReportingService, IUserDataParameters userDataParameters, IControllerParameters controllerParameters, IGameService gameService, IViewMappingService viewMappingService, IStateChangeMappingService stateChangeMappingService, IViewService viewService, IDraftWindowControl draftWindowControl, ISimpleContinuationWindowControl simpleContinuationWindowControl, IAnimationService animationService, ICardService cardService, CardHighlightingController relationshipHighlightingController, GameStateContainer gameStateContainer)
        {
            ServiceProvider = serviceProvider;
            ConsoleVariables = consoleVariables;
            this.BugReportingService = bugReportingService; UserDataParameters = userDataParameters;
            ControllerParameters = controllerParameters;
            GameService = gameService;
            ViewMappingService = viewMappingService;
            StateChangeMappingService = stateChangeMappingService;
            ViewService = viewService;
            AnimationService = animationService;
            RelationshipHighlightingController = relationshipHighlightingController;
            GameStateContainer = gameStateContainer;

            // The view is hidden before the controller's own BackToMainMenuRequested is raised.
            ViewService.BackToMainMenuRequested += () =>
            {
                ViewService.Hide();
                BackToMainMenuRequested.Invoke();
            };

            viewService.OnHandCardMouseEnter += c => HandleEvent<IOnHandCardMouseEnterHandler>(s => s.OnHandCardMouseEnter(cardService.GetCard(GameState, c.CardID)));
            viewService.OnHandCardMouseExit += c => HandleEvent<IOnHandCardMouseExitHandler>(s => s.OnHandCardMouseExit(cardService.GetCard(GameState, c.CardID)));

            viewService.OnActiveConditionsCardMouseEnter += c => HandleEvent<IOnActiveConditionsCardMouseEnterHandler>(s => s.OnActiveConditionsCardMouseEnter(cardService.GetCard(GameState, c.CardID)));
            viewService.OnActiveConditionsCardMouseExit += c => HandleEvent<IOnActiveConditionsCardMouseExitHandler>(s => s.OnActiveConditionsCardMouseExit(cardService.GetCard(GameState, c.CardID)));

            viewService.EmptySpaceClicked += () => HandleEvent<IOnBoardEmptySpaceClickedHandler>(s => s.OnBoardEmptySpaceClicked());

            viewService.OnBoardCardMouseEnter += c => HandleEvent<IOnBoardCardMouseEnterHandler>(s => s.OnBoardCardMouseEnter(cardService.GetCard(GameState, c.CardID)));
            viewService.OnBoardCardMouseExit += c => HandleEvent<IOnBoardCardMouseExitHandler>(s => s.OnBoardCardMouseExit(cardService.GetCard(GameState, c.CardID)));

            viewService.OnCellMouseEnter += p => HandleEvent<IOnCellMouseEnterHandler>(s => s.OnCellMouseEnter(p));
            viewService.OnCellMouseExit += p => HandleEvent<IOnCellMouseExitHandler>(s => s.OnCellMouseExit(p));
            viewService.OnCellMouseDown += p => HandleEvent<IOnCellMouseDownHandler>(s => s.OnCellMouseDown(p));
            viewService.PrimaryActionClicked += () => HandleEvent<IOnPrimaryActionClickedHandler>(s => s.OnPrimaryActionClicked());
            viewService.SecondaryActionClicked += () => HandleEvent<IOnSecondaryActionClickedHandler>(s => s.OnSecondaryActionClicked());
            viewService.CardClicked += c => HandleEvent<IOnCardMouseDownHandler>(s => s.OnCardMouseDown(cardService.GetCard(GameState, c.CardID)));

            // Draft Window Click Events
            draftWindowControl.Minimized += () => HandleEvent<IOnDraftWindowClosedHandler>(s => s.OnDraftWindowClosed());
            draftWindowControl.CardClickedByIndex += idx => HandleEvent<IOnDraftedCardClickedHandler>(s => s.OnDraftedCardClicked(idx));
            draftWindowControl.CardMouseEnterByIndex += idx => HandleEvent<IOnDraftCardEnteredByIndexHandler>(s => s.OnDraftCardEnteredByIndex(idx));
            draftWindowControl.CardMouseExitByIndex += idx => HandleEvent<IOnDraftCardExitedByIndexHandler>(s => s.OnDraftCardExitedByIndex(idx));

            // Simple Continuation Window Click Events
            simpleContinuationWindowControl.Minimized += () => HandleEvent<IOnSimpleContinuationWindowClosedHandler>(s => s.OnSimpleContinuationWindowClosed());
            simpleContinuationWindowControl.CardClickedByIndex += idx => HandleEvent<IOnSimpleContinuationCardClickedHandler>(s => s.OnSimpleContinuationCardClicked(idx));
            simpleContinuationWindowControl.CardMouseEnterByIndex += idx => HandleEvent<IOnSimpleContinuationCardEnteredByIndexHandler>(s => s.OnSimpleContinuationCardEnteredByIndex(idx));
            simpleContinuationWindowControl.CardMouseExitByIndex += idx => HandleEvent<IOnSimpleContinuationCardExitedByIndexHandler>(s => s.OnSimpleContinuationCardExitedByIndex(idx));

            viewService.StoryContinuationWindowMinimized += () => HandleEvent<IOnStoryContinuationWindowClosedHandler>(s => s.OnStoryContinuationWindowClosed());
            viewService.StoryContinuationChosenByIndex += idx => HandleEvent<IOnStoryContinuationClickedHandler>(s => s.OnStoryContinuationClicked(idx));

            viewService.EventWindowMinimized += () => HandleEvent<IOnEventWindowMinimizedHandler>(s => s.OnEventWindowMinimized());
            viewService.EventContinueButtonClicked += () => HandleEvent<IOnEventContinueClickedHandler>(s => s.OnEventContinueClicked());

            viewService.CombatWindowMinimized += () => HandleEvent<IOnCombatWindowMinimizedHandler>(s => s.OnCombatWindowMinimized());
            // Combat damage changes pass the raw card ID plus the amount, not a model card.
            viewService.OnDamageModificationClicked += (c, d) => HandleEvent<IOnCombatDamageModifiedHandler>(s => s.OnCombatDamageModified(c.CardID, d));
            viewService.OnCombatConfirmed += () => HandleEvent<IOnCombatDamageConfirmedHandler>(s => s.OnCombatDamageConfirmed());

            viewService.OnContextOptionClicked += idx => HandleEvent<IOnContextOptionClickedHandler>(s => s.OnContextOptionClicked(idx));
            viewService.OnContextOptionsClosed += () => HandleEvent<IOnContextOptionsClosedHandler>(s => s.OnContextOptionsClosed());

            viewService.OnThreatActionPlayedOkButtonClicked += () => HandleEvent<IOnThreatActionPlayedOkButtonClickedHandler>(s => s.OnThreatActionPlayedOkButtonClicked());

            // Not routed through HandleEvent; it only sets the flag that ProcessGameActionAsync
            // waits on.
            viewService.OnSmallEventOkButtonClicked += () => HasUserClickedOkOnSmallEvent = true;

            viewService.OnNameConfirmed += name => HandleEvent<IOnNameConfirmedHandler>(s => s.OnNameConfirmed(name));

            viewService.OnSetRenamingCharactersEnabled += enabled => HandleEvent<IOnSetRenamingCharactersEnabledHandler>(s => s.OnSetRenamingCharactersEnabled(enabled));
            viewService.OnRenameCardWindowMinimized += () => HandleEvent<IOnRenameCardWindowMinimizedHandler>(s => s.OnRenameCardWindowMinimized());
        }

        /// <summary>
        /// The state is added before OnEnterAsync so it is already current during its own entry; if
        /// entry fails it stays on the stack and the exception is rethrown after logging, with
        /// cancellation logged only as info.
        /// </summary>
        public async Task PushStateAsync(InteractionState newState)
        {
            StateStack = StateStack.Add(newState);
            try
            {
                await newState.OnEnterAsync();
            }
            catch (OperationCanceledException)
            {
                Logger.Info("Operation Cancelled");
                throw;
            }
            catch (Exception e)
            {
                Logger.Error("Error entering state", e);
                throw;
            }
        }

        /// <summary>
        /// Removes oldState, then resumes whichever state is now on top by passing result to its
        /// OnReEnter.
        /// </summary>
        public async Task PopStateAsync(InteractionState oldState, object result = null)
        {
            StateStack = StateStack.Remove(oldState);
            try
            {
                await CurrentState?.OnReEnter(result);
            }
            catch (Exception e)
            {
                Logger.Error("Error re-entering state", e);
                throw;
            }
        }

        /// <summary>
        /// Swaps states without re-entering the state underneath; only the new state gets
        /// OnEnterAsync.
        /// </summary>
        public async Task PopAndPushStateAsync(InteractionState oldState, InteractionState newState)
        {
            StateStack = StateStack.Remove(oldState);
            StateStack = StateStack.Add(newState);
            try
            {
                await newState.OnEnterAsync();
            }
            catch (Exception e)
            {
                Logger.Error("Error entering state", e);
                throw;
            }
        }

        /// <summary>
        /// A new game ends the previous one, resets and shows the view, clears undo and nulls
        /// ViewState. WaitingState goes under ShowIntroState as a base, and the view is built from
        /// the new state before the intro is pushed.
        /// </summary>
        public async Task StartGame(GameState state)
        {
            LastSaveFilePath = null;
            Debug.Log("Starting game");
            try
            {
                await EndGame();
                Debug.Log("Previous game ended");
                ViewService.Reset();
                ViewService.Show();
                Debug.Log("View Reset");
                UndoStateList.Clear();
                GameState = state;
                ViewState = null;
                await PushStateAsync(new WaitingState(ServiceProvider));
                await UpdateViewFromGameAsync();
                await PushStateAsync(new ShowIntroState(ServiceProvider));
            }
            catch (Exception e)
            {
                Logger.Error("Error starting game", e);
                throw;
            }
        }

        /// <summary>
        /// Loading a save follows StartGame but shows the view only after it is built. It then runs
        /// the callback and replays the loaded state with no action.
        /// </summary>
        public async Task ContinueGame(GameState state, string filePath, Action gameLoadedCallback)
        {
            LastSaveFilePath = filePath;

            Debug.Log("Continuing game");
            try
            {
                await EndGame();
                Debug.Log("Previous game ended");
                ViewService.Reset();
                Debug.Log("View Reset");
                UndoStateList.Clear();
                GameState = state;
                ViewState = null;
                await PushStateAsync(new WaitingState(ServiceProvider));
                await UpdateViewFromGameAsync();
                ViewService.Show();
                gameLoadedCallback?.Invoke();
                // A null action skips execution, so only the pending StateChanges of the loaded
                // state are replayed before the next interaction state is chosen from its step.
                await ProcessGameActionAsync(null, UndoTrackingMode.DoNotTrackUndoBeforeAction);
            }
            catch (Exception e)
            {
                Logger.Error("Error continuing game", e);
                throw;
            }
        }

        /// <summary>
        /// Restores the newest snapshot and rebuilds like ContinueGame. For example, after two
        /// tracked actions the list holds two states, and Undo returns to the state before the
        /// second action, leaving one.
        /// </summary>
        public async Task Undo()
        {
            if (UndoStateList.Count == 0)
            {
                Logger.Warning("Undo called but no undo states available");
                return;
            }
            var undoState = UndoStateList[^1];
            UndoStateList.RemoveAt(UndoStateList.Count - 1);

            Debug.Log("Undoing action");
            try
            {
                await EndGame();
                Debug.Log("Previous game ended");
                GameState = undoState;
                ViewState = null;
                await PushStateAsync(new WaitingState(ServiceProvider));
                await UpdateViewFromGameAsync();
                ViewService.Show();
                await ProcessGameActionAsync(null, UndoTrackingMode.DoNotTrackUndoBeforeAction);
            }
            catch (Exception e)
            {
                Logger.Error("Error during undo", e);
                throw;
            }
        }

        public void BackToGameInProgress()
        {
            ViewService.Show();
        }

        /// <summary>
        /// Executes the action and stores the result without replaying its state changes or
        /// touching the view.
        /// </summary>
        public async Task ExecuteGameActionAsync(IGameAction action)
        {
            GameState = await GameService.ExecuteAsync(GameState, action);
        }

        /// <summary>
        /// Stores the view state, awaits the view update, then refreshes relationship highlighting.
        /// </summary>
        public async Task UpdateView(ViewState viewState)
        {
            ViewState = viewState;
            await ViewService.Update(ViewState);
            this.RelationshipHighlightingController.Update(true);
        }

        /// <summary>
        /// Records the view state without updating the view.
        /// </summary>
        public void UpdateViewSilent(ViewState viewState)
        {
            ViewState = viewState;
        }

        /// <summary>
        /// The popped state's predecessor is re-entered before the action begins processing.
        /// </summary>
        public async Task PopAndProcessGameActionAsync(InteractionState oldState, IGameAction action, UndoTrackingMode undoMode)
        {
            await PopStateAsync(oldState);
            await ProcessGameActionAsync(action, undoMode);
        }

        /// <summary>
        /// The exception's MakeRetryable adjusts GameState first, then the same action runs again
        /// with undo history cleared.
        /// </summary>
        public async Task PopAndRetryGameActionAsync(RetryActionState retryState)
        {
            GameState = retryState.RetryableErrorException.MakeRetryable(GameState);
            await PopAndProcessGameActionAsync(retryState, retryState.GameAction, UndoTrackingMode.ClearUndo);
        }

        /// <summary>
        /// Applies a caller-supplied function straight to GameState, bypassing GameService and
        /// state-change replay.
        /// </summary>
        public Task ApplyCommandMutation(Func<GameState, GameState> gameStateMutation, bool updateView)
        {
            GameState = gameStateMutation(GameState);
            if (updateView) return UpdateViewFromGameAsync();
            return Task.CompletedTask;
        }

        private async Task ProcessGameActionAsync(IGameAction action, UndoTrackingMode undoMode)
        {
            IsProcessingGameAction = true;
            // TrackUndoBeforeAction snapshots the state before execution; ClearUndo empties the
            // list and rebuilds the view so its CanUndo drops to false; DoNotTrackUndoBeforeAction
            // leaves the list as it is.
            switch (undoMode)
            {
                case UndoTrackingMode.TrackUndoBeforeAction:
                    UndoStateList.Add(GameState);
                    break;
                case UndoTrackingMode.ClearUndo:
                    UndoStateList.Clear();
                    await UpdateViewFromGameAsync();
                    break;
            }
            try
            {
                // With a null action the current GameState is used, so its pending StateChanges
                // are replayed.
                var newGameState = GameState;
                if (action != null)
                {
                    ViewService.ShowGeneratingSpinner();
                    Logger.Info("Processing game action - " + action.ToString(GameState, ServiceProvider));
                    try
                    {
                        newGameState = await GameService.ExecuteAsync(GameState, action);

                        // EndGame may have run while the action was executing, so the result is
                        // dropped by unwinding.
                        if (IsEndingGame)
                            throw new OperationCanceledException();
                    }
                    catch (RetryableErrorException e)
                    {
                        // A retryable failure pushes RetryActionState and returns without replay;
                        // the finally block still clears IsProcessingGameAction.
                        Logger.Warning("Retryable error occurred " + e.Message);
                        await PushStateAsync(new RetryActionState(ServiceProvider, action, e));
                        return;
                    }
                    // The primary action is hidden only once execution has succeeded.
                    ViewService.HidePrimaryAction();
                }

                // The changes are applied in order, so the view catches up one step at a time.
                // Each mapping also gets the following change, or null for the last: with three
                // changes, index 2 gets null.
                var stateChanges = newGameState.StateChanges;
                for (int i = 0; i < stateChanges.Count; i++)
                {
                    var stateChange = stateChanges[i];
                    var nextStateChange = i == (stateChanges.Count - 1) ? null : stateChanges[i + 1];
                    // Reset before every change so an OK click from an earlier event cannot end a
                    // later wait.
                    HasUserClickedOkOnSmallEvent = false;
                    // Mapping sees GameState from before this change, because GameState is only
                    // advanced after the change is shown.
                    var viewStateChange = StateChangeMappingService.MapStateChange(GameState, ViewState, stateChange, nextStateChange);
                    if (viewStateChange != null)
                    {
                        await ViewService.ShowViewStateChangeAsync(viewStateChange);

                        if (IsEndingGame)
                            throw new OperationCanceledException();
                    }
                    // Advances to the state this change produces, then rebuilds the view from it.
                    GameState = stateChange.PostChangeState;
                    await UpdateViewFromGameAsync();

                    if (IsEndingGame)
                        throw new OperationCanceledException();

                    // A history text change tied to a card (CardID not -1) holds the loop until OK
                    // is clicked, yielding each turn so the UI keeps running.
                    if (stateChange is HistoryTextStateChange hs && hs.CardID != -1)
                    {
                        while (!HasUserClickedOkOnSmallEvent)
                        {
                            await Task.Yield();

                            if (IsEndingGame)
                                throw new OperationCanceledException();
                        }
                    }
                    else if (viewStateChange != null)
                    {
                        // Other shown changes may ask for a fixed pause from the controller
                        // parameters.
                        if (viewStateChange.PauseAfterShowingChange)
                        {
                            await Task.Delay(ControllerParameters.DelayBetweenViewStateChangesMs);

                            if (IsEndingGame)
                                throw new OperationCanceledException();
                        }
                    }

                }
                // The final state is stored with its change list emptied, so a later replay with a
                // null action does not show these changes again.
                GameState = newGameState.WithStateChanges(ImmutableList<IStateChange>.Empty);
                await UpdateViewFromGameAsync();

                if (IsEndingGame)
                    throw new OperationCanceledException();

                // Chooses what comes next; automatic steps call back into ProcessGameActionAsync
                // from here.
                await UpdatePostActionControllerState();
            }
            catch (OperationCanceledException)
            {
                // Ignore
            }
            catch (Exception e)
            {
                Logger.Error("Error processing game action", e);
                // Offers a crash report for the last save; if accepted, the callback hides the
                // view and returns to the main menu. The exception is rethrown afterwards.
                await this.BugReportingService.SuggestReportOnCrashAsync(LastSaveFilePath, () =>
                {
                    ViewService.Hide();
                    BackToMainMenuRequested?.Invoke();
                });
                throw;
            }
            finally
            {
                // Cleared on every exit path so EndGame's wait loop can finish.
                IsProcessingGameAction = false;
            }
        }

        /// <summary>
        /// Maps the game step to the next interaction. Autosave, StartTurn and unlisted steps
        /// advance straight away with a StepAction, while the others push a state that waits for
        /// the player or for a window.
        /// </summary>
        private Task UpdatePostActionControllerState()
        {
            Logger.Info($"Handling updated game state, Step = {GameState.Step}");
            switch (GameState.Step)
            {
                case GameStep.InitialPositionGeneration:
                    if (ConsoleVariables.GetVar<SaveAfterIntroConsoleVar>().Value == 1)
                    {
                        Logger.Info("Saving game after intro generation...");
                        // LastSaveFilePath now points at this save, so a later crash report refers
                        // to it.
                        LastSaveFilePath = Path.Combine(UserDataParameters.SavesFolder, "after_intro.json");
                        bool packageAutosave = ConsoleVariables.GetVar<PackageAutosaveConsoleVar>().Value == 1;
                        GameService.Save(GameState, LastSaveFilePath, packageAutosave);
                    }
                    return PushStateAsync(new ShowIntroState(ServiceProvider));
                case GameStep.Autosave:
                    Logger.Info("Autosaving game...");
                    // Autosave uses a fixed file name and overwrites it each time; the StepAction
                    // that follows clears undo history.
                    LastSaveFilePath = Path.Combine(UserDataParameters.SavesFolder, "autosave.json");
                    bool packageAutosave2 = ConsoleVariables.GetVar<PackageAutosaveConsoleVar>().Value == 1;
                    GameService.Save(GameState, LastSaveFilePath, packageAutosave2);
                    return ProcessGameActionAsync(new StepAction(), UndoTrackingMode.ClearUndo);
                case GameStep.StartTurn:
                    Logger.Info($"=========== Start of Turn {GameState.NumTurn} ===========");
                    return ProcessGameActionAsync(new StepAction(), UndoTrackingMode.DoNotTrackUndoBeforeAction);
                case GameStep.ThreatCasting:
                    return PushStateAsync(new ThreatBeingCastState(ServiceProvider));
                case GameStep.ThreatCombatDamageDistribution:
                    return PushStateAsync(new PlayCombatState(ServiceProvider));
                case GameStep.PlayerDraftSelection:
                    return PushStateAsync(new PickCardState(ServiceProvider));
                case GameStep.PlayerEventOutcomeSelection:
                    // A simple continuation is used for the Passive level, or for Low when the
                    // event is not pivotal. A Low level with a pivotal event, or any other level,
                    // gets the story continuation.
                    if (GameState.NarrativeLevel == NarrativeLevel.Passive || (GameState.NarrativeLevel == NarrativeLevel.Low && !GameState.Event.IsPivotal))
                    {
                        return PushStateAsync(new ChooseSimpleContinuationState(ServiceProvider));
                    }
                    else
                    {
                        return PushStateAsync(new ChooseStoryContinuationState(ServiceProvider));
                    }
                case GameStep.PlayerActionPhase:
                    return PushStateAsync(new PlayerActionPhaseState(ServiceProvider));
                case GameStep.PlayerCombatDamageDistributionAndEndTurnChecks:
                    return PushStateAsync(new PlayCombatState(ServiceProvider));
                case GameStep.PlayerTargetSelection:
                    {
                        var cardService = ServiceProvider.GetRequiredService<ICardService>();
                        // A SourceCardID of -1 means the targeting has no source card, so null is
                        // passed.
                        var sourceCard = GameState.TargetData.SourceCardID == -1 ? null : cardService.GetCard(GameState, GameState.TargetData.SourceCardID);
                        // Each valid target is paired with its own instruction, computed eagerly
                        // by ToList against the current GameState.
                        var targets = GameState.TargetData.ValidTargets.Select(c =>
                        {
                            var card = cardService.GetCard(GameState, c);
                            var instruction = GameState.TargetData.OnTargetInteracted.GetTargetInstruction(GameState, sourceCard, c, ServiceProvider);
                            return (card, instruction);
                        }).ToList();
                        var sharedInstruction = GameState.TargetData.Instruction;
                        return PushStateAsync(new SelectTargetCardState(ServiceProvider, sourceCard, targets, sharedInstruction));
                    }
                case GameStep.ActDetailsGeneration:
                    return PushStateAsync(new ShowActTransitionState(ServiceProvider));
                case GameStep.GameEnded:
                    return PushStateAsync(new EndGameEventState(ServiceProvider));
                // Every other step is advanced automatically without tracking undo.
                default:
                    return ProcessGameActionAsync(new StepAction(), UndoTrackingMode.DoNotTrackUndoBeforeAction);
            }
        }

        public async Task UpdateViewFromGameAsync()
        {
            // The mapping builds on the previous ViewState, while CanUndo is overridden with the
            // controller's own value taken from the undo list.
            var updatedViewState = ViewMappingService.GetViewState(GameState, ViewState);
            if (updatedViewState.CanUndo != CanUndo)
            {
                updatedViewState = updatedViewState.WithCanUndo(CanUndo);
            }
            await UpdateView(updatedViewState);
        }

        /// <summary>
        /// Sets the flag, then repeatedly stops animations and yields until any running action loop
        /// has unwound. It then hides overlay windows and drops all states without calling any exit
        /// hooks.
        /// </summary>
        private async Task EndGame()
        {
            IsEndingGame = true;

            while (IsProcessingGameAction)
            {
                await AnimationService.StopAllGracefully();
                await Task.Yield();
            }

            ViewService.HideSmallEventView();
            ViewService.HideIntroWindow();
            StateStack = ImmutableList<InteractionState>.Empty;

            // Reset last so the next game's processing is not cancelled straight away.
            IsEndingGame = false;
        }
    }
}
