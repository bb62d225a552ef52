using Telmetra.Thronedream.Model.Actions;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Main.Controller.EventHandlers;
using Telmetra.Thronedream.View.Animation;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel;
using UnityEngine;

namespace Telmetra.Thronedream.Main.Controller.States
{
    /// <summary>
    /// State entered when we have drawn a card from the deck and must select the continuation.
    /// This continuation is basically Advance or Interrupt.
    /// </summary>
    internal class ChooseSimpleContinuationState : InteractionState,
                                                   IOnPrimaryActionClickedHandler,
                                                   IOnSimpleContinuationWindowClosedHandler,
                                                   IOnSimpleContinuationCardClickedHandler,
                                                   IOnSimpleContinuationCardEnteredByIndexHandler,
                                                   IOnSimpleContinuationCardExitedByIndexHandler
    {
        public ChooseSimpleContinuationState(System.IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            AudioService = serviceProvider.GetRequiredService<IAudioService>();
            SimpleContinuationWindowControl = serviceProvider.GetRequiredService<ISimpleContinuationWindowControl>();
            ViewMappingService = serviceProvider.GetRequiredService<IViewMappingService>();
            AnimationService = serviceProvider.GetRequiredService<IAnimationService>();
        }

        private readonly IAudioService AudioService;
        private readonly ISimpleContinuationWindowControl SimpleContinuationWindowControl;
        private readonly IViewMappingService ViewMappingService;
        private readonly IAnimationService AnimationService;

        public override Task OnEnterAsync()
        {
            // Play sound effect
            AudioService.PlayEffect("Audio/Effects/pick_card");

            // Show the window, which shows the Advance and Interrupt.
            SimpleContinuationWindowControl.Show();

            // Last, show the primary action (to reopen the window again)
            ViewService.ShowPrimaryAction(
                buttonText: null,
                captionText: "Make Your Choice",
                secondaryButtonText: null);

            // Outcome cards are rebuilt from the current GameState.Event on every entry, so
            // re-entering after a pop shows the current outcomes.
            var (outcomeCards, storyOutcomes) = ViewMappingService.GetAsOutcomeCards(
                this.Controller.GameState,
                this.Controller.GameState.Event);

            // The last argument is true for any narrative level other than None.
            SimpleContinuationWindowControl.Update(
                outcomeCards,
                storyOutcomes,
                "The Wheel Turns\n<size=75%><color=grey>Make Your Choice</color></size>",
                this.Controller.GameState.NarrativeLevel != Core.NarrativeLevel.None);

            return Task.CompletedTask;
        }

        public Task OnPrimaryActionClicked()
        {
            // Input is dropped, not queued, while any registered animation runs, including the
            // pick animation started by a card click.
            if (AnimationService.IsAnimating) {
                return Task.CompletedTask;
            }

            // Primary action should reshow the window and hide itself.
            SimpleContinuationWindowControl.Show();

            // Last, show the primary action (to reopen the window again)
            ViewService.ShowPrimaryAction(
                buttonText: null,
                captionText: "Make Your Choice",
                secondaryButtonText: null);
            return Task.CompletedTask;
        }

        public Task OnSimpleContinuationWindowClosed()
        {
            if (AnimationService.IsAnimating) {
                return Task.CompletedTask;
            }

            // Closing leaves a labelled button to reopen the window. The state stays active until
            // a card is picked.
            ViewService.ShowPrimaryAction("MAKE CHOICE", null, null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Outcome for the one card. Send to the controller,
        /// which will trigger pushing the outcome onto the board
        /// if possible.
        /// </summary>
        public async Task OnSimpleContinuationCardClicked(int idx)
        {
            // Not handled when animating
            if (AnimationService.IsAnimating) {
                return;
            }

            // Play selection animation
            await AnimationService.RegisterAnimation(
                SimpleContinuationWindowControl.AnimateCardPicked(idx));

            // Hide window
            SimpleContinuationWindowControl.Hide();

            // Process choice
            await this.Controller.PopAndProcessGameActionAsync(
                this,
                new ChooseStoryContinuationAction(idx),
                UndoTrackingMode.ClearUndo);
        }

        public Task OnSimpleContinuationCardEnteredByIndex(int idx)
        {
            if (AnimationService.IsAnimating) {
                return Task.CompletedTask;
            }

            // Enter paints white and exit paints black. Both are skipped during animation, so an
            // exit then leaves the white highlight in place.
            SimpleContinuationWindowControl.UpdateCardHighlight(idx, UnityEngine.Color.white);
            return Task.CompletedTask;
        }

        public Task OnSimpleContinuationCardExitedByIndex(int idx)
        {
            if (AnimationService.IsAnimating) {
                return Task.CompletedTask;
            }

            SimpleContinuationWindowControl.UpdateCardHighlight(idx, UnityEngine.Color.black);
            return Task.CompletedTask;
        }
    }
}
