using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Main.Controller.EventHandlers;
using Telmetra.Thronedream.Model.Actions;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Services;
using System;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.States
{
	/// <summary>
	/// Shows the act transition event and lets the player minimize it, reopen it through the
	/// primary action, or continue. Continuing hides the window, leaves this state and steps the
	/// game with the undo history cleared.
	/// </summary>
	internal class ShowActTransitionState : InteractionState,
		IOnPrimaryActionClickedHandler,
		IOnEventWindowMinimizedHandler,
		IOnEventContinueClickedHandler
	{
		private readonly IAudioService AudioService;
		public ShowActTransitionState(IServiceProvider serviceProvider) : base(serviceProvider)
		{
			this.AudioService = serviceProvider.GetRequiredService<IAudioService>();
		}

		public override Task OnEnterAsync()
		{
			this.AudioService.PlayEffect("Audio/Effects/pick_card");
			this.ViewService.ShowEventWindow(this.Controller.ViewState.ActView.ToEventView(), true);
			// NumAct 2 shows "II"; any other value shows "III".
			this.ViewService.ShowPrimaryAction(null, "Act " + ((this.Controller.ViewState.ActView.NumAct == 2) ? "II": "III"));
			return Task.CompletedTask;
		}

		public Task OnPrimaryActionClicked()
		{
			// Reopens the window after it has been minimized, with the same label as on entry.
			this.ViewService.ShowEventWindow(this.Controller.ViewState.ActView.ToEventView(), true);
			this.ViewService.ShowPrimaryAction(null, "Act " + ((this.Controller.ViewState.ActView.NumAct == 2) ? "II" : "III"));
			return Task.CompletedTask;
		}

		public Task OnEventWindowMinimized()
		{
			// While the window is minimized, the label is passed as the first argument instead of
			// the second.
			this.ViewService.ShowPrimaryAction("ACT " + ((this.Controller.ViewState.ActView.NumAct == 2) ? "II" : "III"));
			return Task.CompletedTask;
		}

		public Task OnEventContinueClicked()
		{
			this.ViewService.HideEventWindow();
			this.Controller.PopAndProcessGameActionAsync(this, new StepAction(), UndoTrackingMode.ClearUndo);
			return Task.CompletedTask;
		}
	}
}
