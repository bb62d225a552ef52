/*
 * Handles renaming a character card that was just drafted. On entry it plays a sound and opens the
 * rename window for the card at DraftedCardIdx, then waits for a name. A name that fails the
 * game's validity check reopens the window with the card's current name, while a valid one is
 * trimmed and submitted as the draft pick. Minimizing turns the primary button into a way to
 * reopen the window. The rename toggle writes straight to the user settings that each window
 * opening reads.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

using Telmetra.Thronedream.Main.Controller.EventHandlers;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Actions;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel;
using UnityEngine;

namespace Telmetra.Thronedream.Main.Controller.States
{
	/// <summary>
	/// This is where the user is renaming a character after drafting it.
	/// </summary>
	internal class RenameCardState : InteractionState, IOnPrimaryActionClickedHandler, IOnRenameCardWindowMinimizedHandler, IOnNameConfirmedHandler, IOnSetRenamingCharactersEnabledHandler
	{
		private readonly IAudioService AudioService;
		private readonly IGameQueryService GameQueryService;
		private readonly IViewMappingService ViewMappingService;
		private readonly UserSettings UserSettings;


		/// <summary>
		/// Index into GameState.DraftedCards; each handler looks the card up again from it instead
		/// of keeping the card.
		/// </summary>
		private readonly int DraftedCardIdx;


		public RenameCardState(IServiceProvider serviceProvider, int draftedCardIdx) : base(serviceProvider)
		{
			this.DraftedCardIdx = draftedCardIdx;

			this.AudioService = serviceProvider.GetRequiredService<IAudioService>();
			this.GameQueryService = serviceProvider.GetRequiredService<IGameQueryService>();
			this.ViewMappingService = serviceProvider.GetRequiredService<IViewMappingService>();
			this.UserSettings = serviceProvider.GetRequiredService<UserSettings>();
		}


		#region IViewState

		public override Task OnEnterAsync()
		{
			this.AudioService.PlayEffect("Audio/Effects/pick_card");

			var card = this.Controller.GameState.DraftedCards[this.DraftedCardIdx];
			var cardView = this.ViewMappingService.GetCardView(card, this.Controller.GameState);
			// Only this first opening passes true and the drafted index; the reopenings below pass
			// false and -1.
			this.ViewService.ShowRenameCardWindow(cardView, cardView.Name, this.UserSettings.RenameCharacterCards, true, this.DraftedCardIdx);
			this.ViewService.ShowPrimaryAction(null, "Confirm Character Name", null);
			return Task.CompletedTask;
		}

		public Task OnPrimaryActionClicked()
		{
			var card = this.Controller.GameState.DraftedCards[this.DraftedCardIdx];
			var cardView = this.ViewMappingService.GetCardView(card, this.Controller.GameState);
			this.ViewService.ShowRenameCardWindow(cardView, cardView.Name, this.UserSettings.RenameCharacterCards, false, -1);
			this.ViewService.ShowPrimaryAction(null, "Confirm Character Name", null);
			return Task.CompletedTask;
		}

		#endregion IViewState


		#region Rename Card Window

		public Task OnRenameCardWindowMinimized()
		{
			this.ViewService.ShowPrimaryAction("CONFIRM NAME", null, null);
			return Task.CompletedTask;
		}

		public Task OnNameConfirmed(string name)
		{
			// Check for invalid name
			if (!this.GameQueryService.IsValidCharacterName(this.Controller.GameState, name))
			{
				var card = this.Controller.GameState.DraftedCards[this.DraftedCardIdx];
				var cardView = this.ViewMappingService.GetCardView(card, this.Controller.GameState);
				// The window reopens with the card view's name, not with the rejected text.
				this.ViewService.ShowRenameCardWindow(cardView, cardView.Name, this.UserSettings.RenameCharacterCards, false, -1);
				this.ViewService.ShowPrimaryAction(null, "Confirm Character Name", null);
				return Task.CompletedTask;
			}

			// Valid name, hide and begin processing
			this.ViewService.HideRenameCardWindow();

			// Add draft pick game action
			PickCardAction result = new PickCardAction(this.DraftedCardIdx, name.Trim());
			return this.Controller.PopAndProcessGameActionAsync(this, result, UndoTrackingMode.TrackUndoBeforeAction);
		}

		#endregion Rename Card Window


		public Task OnSetRenamingCharactersEnabled(bool enabled)
		{
			Debug.Log($"Setting renaming character cards to: {enabled}");
			// Takes effect the next time the rename window is shown, since each opening reads this
			// setting.
			this.UserSettings.RenameCharacterCards = enabled;
			return Task.CompletedTask;
		}
	}
}
