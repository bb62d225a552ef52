/*
 * Shows the intro window with the player character's portrait, name and description, plus the
 * act's transition image and text when there is one. With no act view, the game steps on at once;
 * otherwise it waits for CONTINUE.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Main.Controller.EventHandlers;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Actions;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Telmetra.Thronedream.Main.Controller.States
{
	internal class ShowIntroState : InteractionState, 
		IOnPrimaryActionClickedHandler
	{
		private readonly IAudioService AudioService;
		private readonly IIntroWindowControl IntroWindowControl;
		public ShowIntroState(IServiceProvider serviceProvider) : base(serviceProvider)
		{
			this.AudioService = serviceProvider.GetRequiredService<IAudioService>();
			this.IntroWindowControl = serviceProvider.GetRequiredService<IIntroWindowControl>();
		}

		/// <summary>
		/// Static, so it is shared by every instance: re-entering within half a second does not
		/// replay the sound.
		/// </summary>
		private static float LastEnteredTime = 0f;

		public override async Task OnEnterAsync()
		{
			if ((Time.time - LastEnteredTime) > 0.5f)
			{
				this.AudioService.PlayEffect("Audio/Effects/pick_card");
			}
			LastEnteredTime = Time.time;
			this.IntroWindowControl.Show();
			this.IntroWindowControl.Update(
				this.Controller.ViewState.StaticData.PortraitSpriteFilePath,
				this.Controller.ViewState.StaticData.PCName,
				this.Controller.ViewState.StaticData.PCDescription,
				this.Controller.GameState.Step == GameStep.IntroGeneration ? null : this.Controller.ViewState.ActView?.TransitionImageFilePath,
				this.Controller.GameState.Step == GameStep.IntroGeneration ? null : this.Controller.ViewState.ActView?.TransitionText);
			this.ViewService.HidePortraitAndMetrics();
			if (this.Controller.ViewState.ActView == null)
			{
				// Without an act view there is nothing to confirm, so the state pops and steps
				// without waiting for input.
				await this.Controller.PopAndProcessGameActionAsync(this, new StepAction(), UndoTrackingMode.DoNotTrackUndoBeforeAction);
			}
			else
			{
				this.ViewService.ShowPrimaryAction("CONTINUE");
			}
		}

		public Task OnPrimaryActionClicked()
		{
			this.IntroWindowControl.Hide();
			// Neither step path records an undo point.
			return this.Controller.PopAndProcessGameActionAsync(this, new StepAction(), UndoTrackingMode.DoNotTrackUndoBeforeAction);
		}
	}
}
