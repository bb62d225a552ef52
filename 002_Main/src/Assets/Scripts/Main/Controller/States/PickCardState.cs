using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Main.Controller.EventHandlers;
using Telmetra.Thronedream.Model.Actions;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel;
using UnityEngine;

namespace Telmetra.Thronedream.Main.Controller.States
{
    /// <summary>
    /// This state is entered when the board is in a state that expects us to choose a card
    /// from some hidden draft info.
    /// </summary>
    internal class PickCardState : InteractionState,
                                   IOnPrimaryActionClickedHandler,
                                   IOnDraftWindowClosedHandler,
                                   IOnDraftedCardClickedHandler,
                                   IOnDraftCardEnteredByIndexHandler,
                                   IOnDraftCardExitedByIndexHandler
    {
        public PickCardState(System.IServiceProvider serviceProvider) : base(serviceProvider)
        {
            AudioService = serviceProvider.GetRequiredService<IAudioService>();
            DraftWindowControl = serviceProvider.GetRequiredService<IDraftWindowControl>();
            UserSettings = serviceProvider.GetRequiredService<UserSettings>();
        }

        private readonly IAudioService AudioService;
        private readonly IDraftWindowControl DraftWindowControl;
        private readonly UserSettings UserSettings;

        public override Task OnEnterAsync()
        {
            // Play sound effect
            AudioService.PlayEffect("Audio/Effects/pick_card");

            // Show the draft window
            DraftWindowControl.Show();

            // Last, show the primary action (to reopen the draft window again)
            ViewService.ShowPrimaryAction(
                buttonText: null,
                captionText: "Pick Card",
                secondaryButtonText: null);
            return Task.CompletedTask;
        }

        public Task OnPrimaryActionClicked()
        {
            // Primary action should reshow the draft window and hide itself.
            DraftWindowControl.Show();

            // Last, show the primary action (to reopen the draft window again)
            ViewService.ShowPrimaryAction(
                buttonText: null,
                captionText: "Pick Card",
                secondaryButtonText: null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The state stays active after the window closes; the labelled button reopens it.
        /// </summary>
        public Task OnDraftWindowClosed()
        {
            // Draft window closed -> we now need to show primary action so user can open it again.
            ViewService.ShowPrimaryAction("SELECT CARD", null, null);
            return Task.CompletedTask;
        }

        public Task OnDraftedCardClicked(int draftedCardIdx)
        {
            // The window is hidden first, and the picked index is stored through UpdateViewSilent
            // before either branch, so both the rename path and the pick action see it.
            DraftWindowControl.Hide();

            var viewState = this.Controller.ViewState.WithLastPickedCardIndex(draftedCardIdx);
            this.Controller.UpdateViewSilent(viewState);

            // draftedCardIdx is not range-checked here, so it must be a valid index into
            // DraftedCards. Character cards go to RenameCardState first when renaming is enabled,
            // and the pick is then left to that state.
            if (this.Controller.GameState.DraftedCards[draftedCardIdx].CardType == CardType.Character
                && this.UserSettings.RenameCharacterCards) {
                return this.Controller.PopAndPushStateAsync(
                    this,
                    new RenameCardState(ServiceProvider, draftedCardIdx));
            }

            // Undo is tracked before the action, so a draft pick can be undone, unlike
            // continuation choices, which clear undo.
            return this.Controller.PopAndProcessGameActionAsync(
                this,
                new PickCardAction(draftedCardIdx, null),
                UndoTrackingMode.TrackUndoBeforeAction);
        }

        public Task OnDraftCardEnteredByIndex(int idx)
        {
            // There is no animation guard here; highlights follow the pointer at all times.
            DraftWindowControl.UpdateCardHighlight(idx, UnityEngine.Color.white);
            return Task.CompletedTask;
        }

        public Task OnDraftCardExitedByIndex(int idx)
        {
            DraftWindowControl.UpdateCardHighlight(idx, UnityEngine.Color.black);
            return Task.CompletedTask;
        }
    }
}
