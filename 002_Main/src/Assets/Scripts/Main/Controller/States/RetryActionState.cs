/*
 * Shown after a game action fails with a retryable error. It keeps the failed action and its
 * exception in public fields and shows a RETRY button. A click hands this state to the
 * controller's PopAndRetryGameActionAsync.
 */
using System;
using System.Threading.Tasks;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Main.Controller.EventHandlers;
using Telmetra.Thronedream.View;
using UnityEngine;

namespace Telmetra.Thronedream.Main.Controller.States
{
	internal class RetryActionState : InteractionState, IOnPrimaryActionClickedHandler
	{
		public readonly IGameAction GameAction;
		public readonly RetryableErrorException RetryableErrorException;

		public RetryActionState(IServiceProvider serviceProvider, IGameAction gameAction, RetryableErrorException retryableErrorException) : base(serviceProvider)
		{
			this.GameAction = gameAction;
			this.RetryableErrorException = retryableErrorException;
		}

		public override Task OnEnterAsync()
		{
			Debug.Log("Entering retry state...");
			this.ViewService.ShowPrimaryAction("RETRY", null, null);
			return Task.CompletedTask;
		}

		public Task OnPrimaryActionClicked()
		{
			return this.Controller.PopAndRetryGameActionAsync(this);
		}
	}
}
