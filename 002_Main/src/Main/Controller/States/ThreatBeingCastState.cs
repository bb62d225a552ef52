/*
 * Announces a threat card being cast. It resolves the card from the game state's CastingCardID,
 * maps it to a view and shows it beside the small event view with a sound, then steps the game
 * once the player confirms.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Main.Controller.EventHandlers;
using Telmetra.Thronedream.Model.Actions;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel;
using System;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.States
{
	internal class ThreatBeingCastState : InteractionState,
		IOnThreatActionPlayedOkButtonClickedHandler
	{
		private readonly IAudioService AudioService;
		public ThreatBeingCastState(IServiceProvider serviceProvider) : base(serviceProvider)
		{
			this.AudioService = serviceProvider.GetRequiredService<IAudioService>();
		}

		public override Task OnEnterAsync()
		{
			var cardService = this.ServiceProvider.GetService<ICardService>();
			var mappingService = this.ServiceProvider.GetRequiredService<IViewMappingService>();
			Card card = cardService.GetCard(this.Controller.GameState, this.Controller.GameState.CastingCardID);
			// Passes null as the third argument of the view mapping.
			var cardView = mappingService.GetCardView(card, this.Controller.GameState, null);

			this.AudioService.PlayEffect("Audio/Effects/threat_played");
			this.ViewService.ShowThreatActionPlayed(cardView, this.Controller.ViewState.SmallEventView);
			return Task.CompletedTask;
		}

		public async Task OnThreatActionPlayedOkButtonClicked()
		{
			// Records an undo point before stepping past the threat.
			await this.Controller.PopAndProcessGameActionAsync(this, new StepAction(), UndoTrackingMode.TrackUndoBeforeAction);
		}
	}
}
