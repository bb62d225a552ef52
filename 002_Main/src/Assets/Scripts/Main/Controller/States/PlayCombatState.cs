/*
 * Runs the combat damage step: on entry it plays a sound, highlights the combat cell and animates
 * the combat window in, then turns window events into game actions. Each damage change is executed
 * and pushed to the view in place. Confirming hides the window and hands a confirm action,
 * together with this state, to the controller. A lock flag set around each change makes further
 * changes and the confirm be ignored until the current change has been applied. Minimizing the
 * window turns the primary button into a way to reopen it.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Main.Controller.EventHandlers;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Actions;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Services;

namespace Telmetra.Thronedream.Main.Controller.States
{
	/// <summary>
	/// State where the cells indicated for combat damaged are shown, and the player clicks damage controls.
	/// </summary>
	internal class PlayCombatState : InteractionState, IOnPrimaryActionClickedHandler, IOnCombatWindowMinimizedHandler, IOnCombatDamageModifiedHandler, IOnCombatDamageConfirmedHandler
	{
		private readonly IAudioService AudioService;


		/// <summary>
		/// Set only while ModifyDamage awaits the controller; while it is true, damage changes and
		/// confirmation are dropped, not queued.
		/// </summary>
		private bool IsInteractionLocked = false;


		public PlayCombatState(IServiceProvider serviceProvider)
			: base(serviceProvider)
		{
			this.AudioService = serviceProvider.GetRequiredService<IAudioService>();
		}

		public override async Task OnEnterAsync()
		{
			this.ViewService.ShowPrimaryAction(null, "Distribute Combat Damage", null);
			this.AudioService.PlayEffect("Audio/Effects/combat_starting");

			BoardPos combatPos = this.Controller.ViewState.CombatDamageView.BoardPosition;
			this.ViewService.HighlightCell(combatPos, StyleConstants.UI_Highlight_Cell_Combat);
			await this.ViewService.AnimateShowCombatWindowAsync(combatPos);
		}

		/// <summary>
		/// Reached after the window was minimized and the primary button reads COMBAT; restores the
		/// window and its instruction.
		/// </summary>
		public Task OnPrimaryActionClicked()
		{
			this.ViewService.ShowPrimaryAction(null, "Distribute Combat Damage", null);
			this.ViewService.ShowCombatWindow();
			return Task.CompletedTask;
		}

		#region Combat Window

		public Task OnCombatWindowMinimized()
		{
			this.ViewService.ShowPrimaryAction("COMBAT", null, null);
			return Task.CompletedTask;
		}

		public async Task OnCombatDamageModified(int cardID, int damageDelta)
		{
			if (!this.IsInteractionLocked)
			{
				ModifyDamageDistributionAction action = new ModifyDamageDistributionAction(cardID, damageDelta);
				await ModifyDamage(action);
			}
		}

		public Task OnCombatDamageConfirmed()
		{
			if (!this.IsInteractionLocked)
			{
				this.ViewService.HideCombatWindow();
				this.ViewService.ClearCellAndTokenHighlights();

				ConfirmDamageDistributionAction action = new ConfirmDamageDistributionAction();
				// Undo is tracked after the action during the ThreatCombatDamageDistribution step
				// and before it in every other step.
				UndoTrackingMode tracking = this.Controller.GameState.Step == GameStep.ThreatCombatDamageDistribution ? UndoTrackingMode.TrackUndoAfterAction : UndoTrackingMode.TrackUndoBeforeAction;
				return this.Controller.PopAndProcessGameActionAsync(this, action, tracking);
			}
			else
			{
				return Task.CompletedTask;
			}
		}


		private async Task ModifyDamage(ModifyDamageDistributionAction action)
		{
			this.IsInteractionLocked = true;

			await this.Controller.ExecuteGameActionAsync(action); // Applies changes to game state and backgrounds updates to the view state
			await this.Controller.UpdateViewFromGameAsync(); // Applies changes from the view state to the view service

			// The combat cell highlight is applied again after the view refresh, at the cell the
			// updated view state now reports.
			BoardPos combatPos = this.Controller.ViewState.CombatDamageView.BoardPosition;
			this.ViewService.HighlightCell(combatPos, StyleConstants.UI_Highlight_Cell_Combat);

			this.IsInteractionLocked = false;
		}

		#endregion Combat Window
	}
}
