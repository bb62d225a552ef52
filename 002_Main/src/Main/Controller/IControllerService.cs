/*
 * Contract of the game controller. It exposes the current game and view state, the last save path
 * and whether undo is possible. It also pushes and pops interaction states, runs game actions and
 * state mutations, and updates the view. Several state calls pair a pop with the step that follows
 * it, such as pushing a new state, processing an action or retrying one, so a state can be left
 * and the next step taken in one awaited call.
 */
using System;
using System.Threading.Tasks;
using Telmetra.Thronedream.Main.Controller.States;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.ViewModel.State;

namespace Telmetra.Thronedream.Main.Controller
{
    internal interface IControllerService
    {
        GameState GameState { get; }
        ViewState ViewState { get; }
        string LastSaveFilePath { get; }
        bool CanUndo { get; }

        event Action BackToMainMenuRequested;

        Task StartGame(GameState state);
        Task ContinueGame(GameState state, string filePath, Action gameLoadedCallback);
        Task Undo();
        void BackToGameInProgress();

        Task PushStateAsync(InteractionState newState);
        Task PopStateAsync(InteractionState oldState, object result = null);
        Task PopAndPushStateAsync(InteractionState oldState, InteractionState newState);
        Task PopAndProcessGameActionAsync(InteractionState oldState, IGameAction action, UndoTrackingMode undoMode);
        Task PopAndRetryGameActionAsync(RetryActionState retryState);

        Task ExecuteGameActionAsync(IGameAction action);
        /// <summary>
        /// The mutation is passed as a function from one GameState to another rather than as a
        /// change to apply in place.
        /// </summary>
        Task ApplyCommandMutation(Func<GameState, GameState> gameStateMutation, bool updateView);

        Task UpdateView(ViewState viewState);
        void UpdateViewSilent(ViewState viewState);
        Task UpdateViewFromGameAsync();
    }
}
