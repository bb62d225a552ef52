using Telmetra.Thronedream.Model.Actions;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Main.Controller.EventHandlers;
using Telmetra.Thronedream.View.Services;

namespace Telmetra.Thronedream.Main.Controller.States
{
    /// <summary>
    /// State entered when we have drawn a card from the deck and must select the continuation.
    /// This continuation is basically Advance or Interrupt.
    /// </summary>
    internal class ChooseStoryContinuationState : InteractionState,
                                                  IOnPrimaryActionClickedHandler,
                                                  IOnStoryContinuationWindowClosedHandler,
                                                  IOnStoryContinuationClickedHandler
    {
        public ChooseStoryContinuationState(System.IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            AudioService = serviceProvider.GetRequiredService<IAudioService>();
        }

        private readonly IAudioService AudioService;

        /// <summary>
        /// Entry and OnPrimaryActionClicked show the same window and caption, so reopening looks
        /// the same as first entry.
        /// </summary>
        public override Task OnEnterAsync()
        {
            // Play sound effect
            AudioService.PlayEffect("Audio/Effects/branching_point");

            // Re-show the story continuation window
            ViewService.ShowStoryContinuationWindow();

            // Last, show the primary action (to reopen the window again)
            ViewService.ShowPrimaryAction(
                buttonText: null,
                captionText: "Choose Story Continuation",
                secondaryButtonText: null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike ChooseSimpleContinuationState, these handlers have no animation guard.
        /// </summary>
        public Task OnPrimaryActionClicked()
        {
            // Primary action should reshow the window and hide itself.
            ViewService.ShowStoryContinuationWindow();

            // Last, show the primary action (to reopen the window again)
            ViewService.ShowPrimaryAction(
                buttonText: null,
                captionText: "Choose Story Continuation",
                secondaryButtonText: null);
            return Task.CompletedTask;
        }

        public Task OnStoryContinuationWindowClosed()
        {
            // Window closed -> we now need to show primary action so user can open it again.
            ViewService.ShowPrimaryAction("SELECT CONTINUATION", null, null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Outcome for the one card. Send to the controller,
        /// which will trigger pushing the outcome onto the board
        /// if possible.
        /// </summary>
        public Task OnStoryContinuationClicked(int continuationIdx)
        {
            // The window is hidden before the pop, so it is already gone when the action is
            // processed.
            ViewService.HideStoryContinuationWindow();
            // Same action type as the simple continuation, indexed by continuation. It also clears
            // undo.
            return this.Controller.PopAndProcessGameActionAsync(
                this,
                new ChooseStoryContinuationAction(continuationIdx),
                UndoTrackingMode.ClearUndo);
        }
    }
}
