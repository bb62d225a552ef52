/*
 * Drives the player's main turn decisions. It highlights each hand card by playability and each
 * card in play that has abilities, answers hover and click events, and turns a choice into a card
 * play, an ability use or the end of the turn. A choice that needs more input stores the pending
 * card and ability index in fields and pushes a child state, either a position picker or an option
 * menu. When that child returns, OnReEnter reads its result as a cell or an option index and then
 * completes or cancels the pending choice. Hover prompts appear after a delay and only if the same
 * card is still hovered.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Main.Controller.EventHandlers;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Abilities;
using Telmetra.Thronedream.Model.Actions;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;

#nullable enable
namespace Telmetra.Thronedream.Main.Controller.States
{
	/// <summary>
	/// This is where the user determines what action the player's alter should take this time.
	/// </summary>
	internal class PlayerActionPhaseState : InteractionState, IOnPrimaryActionClickedHandler, IOnHandCardMouseEnterHandler, IOnHandCardMouseExitHandler, IOnActiveConditionsCardMouseEnterHandler, IOnActiveConditionsCardMouseExitHandler, IOnBoardCardMouseEnterHandler, IOnBoardCardMouseExitHandler, IOnCardMouseDownHandler
	{
		/// <summary>
		/// Color for cards that cannot be played for an explained reason; it is also embedded as a
		/// hex color tag in the hover explanation text.
		/// </summary>
		private static readonly Color InvalidityColor = new Color(1.0f, 0.5f, 0.25f);


		private readonly IViewParameters ViewParameters;
		private readonly IGameQueryService GameQueryService;
		private readonly ICoroutineService CoroutineService;


		/// <summary>
		/// Card selected for playing or ability usage, pending target selection.
		/// </summary>
		private Card? SelectedCard = null;

		/// <summary>
		/// Selected ability for selected card, or -1 if none.
		/// </summary>
		private int SelectedAbilityIdx = -1;

		/// <summary>
		/// The card that is currently being hovered.
		/// </summary>
		private Card? HoveredHandCard = null;
		/// <summary>
		/// The card that is currently being hovered.
		/// </summary>
		private Card? HoveredBoardCard = null;
		/// <summary>
		/// The card that is currently being hovered.
		/// </summary>
		private Card? HoveredActiveConditionsCard = null;


		public PlayerActionPhaseState(IServiceProvider serviceProvider) : base(serviceProvider)
		{
			this.ViewParameters = serviceProvider.GetRequiredService<IViewParameters>();
			this.GameQueryService = serviceProvider.GetRequiredService<IGameQueryService>();
			this.CoroutineService = serviceProvider.GetRequiredService<ICoroutineService>();
		}

		#region IViewState

		public override Task OnEnterAsync()
		{
			this.HighlightActionableCards();
			this.ViewService.ShowPrimaryAction("END TURN", "Play a card, trigger an ability, or end the turn", null);
			return Task.CompletedTask;
		}

		public override Task OnReEnter(object result)
		{
			// A cell result follows ChoosePlayPosition or ChooseTargetLocation; SelectedAbilityIdx
			// tells them apart, since a card play leaves it at -1 and a target-location ability
			// sets it first.
			if (result is BoardPos)
			{
				// Result is the cell selected for the play or ability
				BoardPos playablePos = (BoardPos)result;

				// Queue up execution of play from hand or use of ability
				if (this.SelectedAbilityIdx == -1)
				{
					return this.PlayCard(this.SelectedCard!, playablePos);
				}
				else
				{
					return this.UseAbility(this.SelectedCard!, this.SelectedAbilityIdx, playablePos);
				}
			}
			else if (result is int)
			{
				// An option index from a menu pushed by ChooseOption; the abilities are fetched
				// again so that indexes line up with the names that were shown.
				int selected = (int)result;
				var abilities = this.GameQueryService.GetAbilities(this.Controller.GameState, this.SelectedCard!);

				// A set SelectedAbilityIdx here means the two-entry Confirm menu was shown, where
				// index 0 is the ability itself; passing true makes PushAbilityHandlingState use
				// it without asking again.
				if (this.SelectedAbilityIdx != -1 && selected == 0)
				{
					return this.PushAbilityHandlingState(this.SelectedCard!, abilities, this.SelectedAbilityIdx, true);
				}
				else if (selected < abilities.Length)
				{
					return this.PushAbilityHandlingState(this.SelectedCard!, abilities, selected, true);
				}
			}

			// Result is a cancellation of selecting cell or cell
			this.SelectedCard = null;
			// Any other result, including a cancelled picker, clears the pending selection and
			// restores the default highlights and prompt.
			this.SelectedAbilityIdx = -1;
			this.HighlightActionableCards();
			this.ViewService.ShowPrimaryAction("END TURN", "Play a card, trigger an ability, or end the turn", null);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Colors each hand card by playability and each card in play with at least one ability in
		/// cyan, choosing the highlight call by card type; local conditions not owned by the player
		/// fall through to the token highlight.
		/// </summary>
		private void HighlightActionableCards()
		{
			IZoneService zoneService = this.ServiceProvider.GetRequiredService<IZoneService>();

			// Highlight playable cards in hand
			// NOTE: Highlight must preceed ability highlight for protctors so that it shares the same color
			foreach (Card card in zoneService.GetCardsInHand(this.Controller.GameState))
			{
				this.HighlightCardInHand(card);
			}

			// Highlight cards in play that have abilities
			foreach (Card card in zoneService.GetCardsInPlay(this.Controller.GameState, CardOwnershipQuery.Both))
			{
				if (this.GameQueryService.GetAbilities(this.Controller.GameState, card).Length > 0)
				{
					if (card.CardType == CardType.Location)
					{
						this.ViewService.HighlightCellLocation(card.BoardPosition, Color.cyan);
					}
					else if (card.CardType == CardType.LocalCondition && card.IsOwnedByPlayer)
					{
						this.ViewService.HighlightCellCondition(card.BoardPosition, Color.cyan);
					}
					else if (card.CardType == CardType.GlobalCondition)
					{
						this.ViewService.HighlightCardInActiveConditions(card.ID, Color.cyan);
					}
					else
					{
						this.ViewService.HighlightCellToken(card.BoardPosition, card.ID, Color.cyan);
					}
				}
			}
		}

		public Task OnPrimaryActionClicked()
		{
			this.ClearHighlights();
			return this.EndTurn();
		}

		public Task OnHandCardMouseEnter(Card card)
		{
			// Hand card hover behavior
			this.HoveredHandCard = card;
			// The playability color is set first; a playable card is then overridden with white as
			// its hover color, while an unplayable card keeps its color.
			this.HighlightCardInHand(card);

			ValidityExplanation validity = this.GameQueryService.CanPlayCard(this.Controller.GameState, card);
			if (validity)
			{
				this.ViewService.HighlightCardInHand(card.ID, Color.white);
				// Each delayed callback checks that this card is still the hovered one, so a card
				// the mouse has already left never gets its prompt shown.
				this.CoroutineService.DelayedCall(this.ViewParameters.HoverReaction_Delay, () =>
				{
					if (this.HoveredHandCard == card) this.ViewService.ShowPrimaryAction(null, $"Play {card.Name}", null);
				});
			}
			else if (validity.Validity == Validity.InvalidExplained)
			{
				// Only explained invalidity shows a reason, and the explanation is wrapped in a
				// color tag built from InvalidityColor.
				this.CoroutineService.DelayedCall(this.ViewParameters.HoverReaction_Delay, () =>
				{
					if (this.HoveredHandCard == card) this.ViewService.ShowPrimaryAction(null, $"Cannot play {card.Name}: <color={InvalidityColor.ToHexString()}>{validity.Explanation}</color>", null);
				});
			}
			else
			{
				// Any other validity falls back to the default turn prompt.
				this.CoroutineService.DelayedCall(this.ViewParameters.HoverReaction_Delay, () =>
				{
					if (this.HoveredHandCard == card) this.ViewService.ShowPrimaryAction("END TURN", "Play a card, trigger an ability, or end the turn", null);
				});
			}

			return Task.CompletedTask;
		}

		public Task OnHandCardMouseExit(Card card)
		{
			// Hand card hover behavior
			this.HoveredHandCard = null;
			// Recoloring by playability removes the white hover color.
			this.HighlightCardInHand(card);
			// The default prompt returns only if no hand card is hovered when the delay ends, so
			// moving straight onto another hand card keeps that card's prompt.
			this.CoroutineService.DelayedCall(this.ViewParameters.HoverReaction_Delay, () =>
			{
				if (this.HoveredHandCard == null) this.ViewService.ShowPrimaryAction("END TURN", "Play a card, trigger an ability, or end the turn", null);
			});

			return Task.CompletedTask;
		}

		public Task OnActiveConditionsCardMouseEnter(Card card)
		{
			// Board card hover behavior
			this.HoveredActiveConditionsCard = card;
			if (this.GameQueryService.GetAbilities(this.Controller.GameState, card).Length > 0)
			{
				this.ViewService.HighlightCardInActiveConditions(card.ID, Color.white);
				this.CoroutineService.DelayedCall(this.ViewParameters.HoverReaction_Delay, () =>
				{
					if (this.HoveredActiveConditionsCard == card) this.ViewService.ShowPrimaryAction(null, $"Trigger an ability on {card.Name}", null);
				});
			}
			else
			{
				this.CoroutineService.DelayedCall(this.ViewParameters.HoverReaction_Delay, () =>
				{
					if (this.HoveredActiveConditionsCard == card) this.ViewService.ShowPrimaryAction("END TURN", "Play a card, trigger an ability, or end the turn", null);
				});
			}

			return Task.CompletedTask;
		}

		public Task OnActiveConditionsCardMouseExit(Card card)
		{
			// Board card hover behavior
			this.HoveredActiveConditionsCard = null;
			this.CoroutineService.DelayedCall(this.ViewParameters.HoverReaction_Delay, () =>
			{
				if (this.HoveredActiveConditionsCard == null) this.ViewService.ShowPrimaryAction("END TURN", "Play a card, trigger an ability, or end the turn", null);
			});

			// Only cards with abilities were turned white on enter, so only those go back to cyan.
			if (this.GameQueryService.GetAbilities(this.Controller.GameState, card).Length > 0)
			{
				this.ViewService.HighlightCardInActiveConditions(card.ID, Color.cyan);
			}

			return Task.CompletedTask;
		}

		public Task OnBoardCardMouseEnter(Card card)
		{
			// Board card hover behavior
			this.HoveredBoardCard = card;
			// Captured here and read again by the delayed callback to choose the wording.
			ImmutableArray<CardAbility> abilities = this.GameQueryService.GetAbilities(this.Controller.GameState, card);
			if (abilities.Length > 0)
			{
				if (card.CardType == CardType.Location)
				{
					this.ViewService.HighlightCellLocation(card.BoardPosition, Color.white);
				}
				else if (card.CardType == CardType.LocalCondition && card.IsOwnedByPlayer)
				{
					this.ViewService.HighlightCellCondition(card.BoardPosition, Color.white);
				}
				else
				{
					this.ViewService.HighlightCellToken(card.BoardPosition, card.ID, Color.white);
				}

				this.CoroutineService.DelayedCall(this.ViewParameters.HoverReaction_Delay, () =>
				{
					if (this.HoveredBoardCard == card)
					{
						// The wording depends on an ability named "Move": with Move as the only
						// ability the prompt is "Move X", with Move among others it names both,
						// and otherwise it offers an ability.
						if (abilities.Length == 1 && abilities[0].Name == "Move") this.ViewService.ShowPrimaryAction(null, $"Move {card.Name}", null);
						else if (abilities.Any(a => a.Name == "Move")) this.ViewService.ShowPrimaryAction(null, $"Move or trigger an ability on {card.Name}", null);
						else this.ViewService.ShowPrimaryAction(null, $"Trigger an ability on {card.Name}", null);
					}
				});
			}
			else
			{
				this.CoroutineService.DelayedCall(this.ViewParameters.HoverReaction_Delay, () =>
				{
					if (this.HoveredBoardCard == card) this.ViewService.ShowPrimaryAction("END TURN", "Play a card, trigger an ability, or end the turn", null);
				});
			}

			return Task.CompletedTask;
		}

		public Task OnBoardCardMouseExit(Card card)
		{
			this.HoveredBoardCard = null;
			this.CoroutineService.DelayedCall(this.ViewParameters.HoverReaction_Delay, () =>
			{
				if (this.HoveredBoardCard == null) this.ViewService.ShowPrimaryAction("END TURN", "Play a card, trigger an ability, or end the turn", null);
			});

			// Board card hover behavior
			if (this.GameQueryService.GetAbilities(this.Controller.GameState, card).Length > 0)
			{
				if (card.CardType == CardType.Location)
				{
					this.ViewService.HighlightCellLocation(card.BoardPosition, Color.cyan);
				}
				else if (card.CardType == CardType.LocalCondition && card.IsOwnedByPlayer)
				{
					this.ViewService.HighlightCellCondition(card.BoardPosition, Color.cyan);
				}
				else
				{
					this.ViewService.HighlightCellToken(card.BoardPosition, card.ID, Color.cyan);
				}
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Dispatches a click by zone. A playable hand card is either played at once or sent to a
		/// position picker. A card in play or in any other zone that has abilities runs its only
		/// ability, or opens a menu of its ability names plus Cancel.
		/// </summary>
		public Task OnCardMouseDown(Card card)
		{
			// Clicking on card in hand
			if (card.Zone == CardZone.Hand && this.GameQueryService.CanPlayCard(this.Controller.GameState, card))
			{
				this.ClearHighlights();

				// Check whether need to ask for play position
				bool positioned = this.GameQueryService.IsCardPositionedOnPlay(card);
				// A positioned card is stored in SelectedCard before the picker is pushed, and
				// OnReEnter later receives the chosen cell.
				if (positioned)
				{
					// Select card for playing; then ask for play cell selection
					this.ViewService.HighlightCardInHand(card.ID, new Color(1.0f, 0.5f, 0.3f));
					this.SelectedCard = card;
					var playablePositions = this.GameQueryService.GetPlayablePositions(this.Controller.GameState, card);
					return this.ChoosePlayPosition(playablePositions);
				}
				else
				{
					// Positionless card; just play it
					return this.PlayCard(card, null);
				}
			}

			// Clicking on card on board
			else if (card.Zone == CardZone.Play)
			{
				ImmutableArray<CardAbility> abilities = this.GameQueryService.GetAbilities(this.Controller.GameState, card);
				if (abilities.Length > 0)
				{
					this.ClearHighlights();
					this.ViewService.HighlightCellToken(card.BoardPosition, card.ID, new Color(1.0f, 0.5f, 0.3f));

					// A single ability skips the menu; passing false means a Confirm ability still
					// asks for confirmation.
					if (abilities.Length == 1)
					{
						// Use the only ability
						return this.PushAbilityHandlingState(card, abilities, 0, false);
					}
					else
					{
						// Select card; then ask which ability
						this.SelectedCard = card;
						this.SelectedAbilityIdx = -1; // Default to undefined ability, ready to cancel
						List<string> abilityNames = abilities.Select(a => a.Name).ToList();
						abilityNames.Add("Cancel");
						return this.ChooseOption("Choose an ability", abilityNames);
					}
				}
				else
				{
					// Ignore click
				}
			}

			// Clicking on instant card
			else
			{
				// Cards in any other zone take the same ability flow as cards in play but are
				// highlighted in the active conditions area.
				ImmutableArray<CardAbility> abilities = this.GameQueryService.GetAbilities(this.Controller.GameState, card);
				if (abilities.Length > 0)
				{
					this.ClearHighlights();
					this.ViewService.HighlightCardInActiveConditions(card.ID, new Color(1.0f, 0.5f, 0.3f));

					if (abilities.Length == 1)
					{
						// Use the only ability
						return this.PushAbilityHandlingState(card, abilities, 0, false);
					}
					else
					{
						// Select card; then ask which ability
						this.SelectedCard = card;
						this.SelectedAbilityIdx = -1; // Default to undefined ability, ready to cancel
						List<string> abilityNames = abilities.Select(a => a.Name).ToList();
						abilityNames.Add("Cancel");
						return this.ChooseOption("Choose an ability", abilityNames);
					}
				}
				else
				{
					// Ignore click
				}
			}

			// Reached for unplayable hand cards and for cards without abilities; the click changes
			// nothing.
			return Task.CompletedTask;
		}

		/// <summary>
		/// Decides how much more input an ability needs. None runs it at once with an undefined
		/// position. Confirm runs it at once only when triggerOnConfirm is true and otherwise shows
		/// a two-entry confirm menu. DetermineLocation pushes a target picker. Both prompts store
		/// the card and index for OnReEnter, and any other AdditionalInput value throws
		/// NotImplementedException.
		/// </summary>
		private Task PushAbilityHandlingState(Card card, ImmutableArray<CardAbility> abilities, int abilityIdx, bool triggerOnConfirm)
		{
			CardAbility ability = abilities[abilityIdx];
			switch (ability.AdditionalInput)
			{
				case AdditionalInput.None:
					return this.UseAbility(card, abilityIdx, BoardPos.Undefined);
				case AdditionalInput.Confirm:
					if (triggerOnConfirm)
					{
						return this.UseAbility(card, abilityIdx, BoardPos.Undefined);
					}
					else
					{
						this.SelectedCard = card;
						this.SelectedAbilityIdx = abilityIdx;
						return this.ChooseOption("Confirm", new[] { ability.Name, "Cancel" });
					}
				case AdditionalInput.DetermineLocation:
					this.SelectedCard = card;
					this.SelectedAbilityIdx = abilityIdx;
					return this.ChooseTargetLocation(ability);
				default: throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Valid cards are cyan and obviously invalid ones black; every other result, including
		/// explained invalidity, uses InvalidityColor.
		/// </summary>
		private void HighlightCardInHand(Card card)
		{
			ValidityExplanation validity = this.GameQueryService.CanPlayCard(this.Controller.GameState, card);
			if (validity.Validity == Validity.Valid)
			{
				this.ViewService.HighlightCardInHand(card.ID, Color.cyan);
			}
			else if (validity.Validity == Validity.InvalidObvious)
			{
				this.ViewService.HighlightCardInHand(card.ID, Color.black);
			}
			else
			{
				this.ViewService.HighlightCardInHand(card.ID, InvalidityColor);
			}
		}

		private void ClearHighlights()
		{
			this.ViewService.ClearHandHighlights();
			this.ViewService.ClearActiveConditionsHighlights();
			this.ViewService.ClearCellAndTokenHighlights();
		}

		#endregion IViewState


		private Task ChooseOption(string instruction, IReadOnlyList<string> abilityNames)
		{
			return this.Controller.PushStateAsync(new ChooseFromContextOptionsState(this.ServiceProvider, instruction, abilityNames));
		}

		/// <summary>
		/// chosenPos is null for cards that are not positioned on play.
		/// </summary>
		private Task PlayCard(Card card, BoardPos? chosenPos)
		{
			this.ClearHighlights();
			this.ViewService.HideSmallEventView();

			var action = new PlayCardAction(card.ID, chosenPos);
			// The state hands itself to the controller along with the action; undo is tracked
			// before the action, as it is for abilities and for ending the turn.
			return this.Controller.PopAndProcessGameActionAsync(this, action, UndoTrackingMode.TrackUndoBeforeAction);
		}

		private Task ChoosePlayPosition(ImmutableArray<(BoardPos Pos, ValidityExplanation Validity)> playablePositions)
		{
			// The lambda builds the per-target prompt, saying "here" when the target is null and
			// using its name otherwise; the last string is the message shown when no position is
			// valid.
			return this.Controller.PushStateAsync(new DeterminePositionState(this.ServiceProvider, playablePositions, $"Click on a highlighted space on the board to play this card. <color={StyleConstants.TertiaryTextColor.ToHexString()}>Click elsewhere to cancel.</color>", t => $"Play the card {(t == null ? "here" : "at " + t.Name)}", "There are no valid positions to play this card. Click anywhere on the board to cancel."));
		}

		private Task UseAbility(Card card, int abilityIdx, BoardPos chosenPos)
		{
			this.ClearHighlights();
			this.ViewService.HideSmallEventView();

			var action = new UseAbilityAction(card.ID, abilityIdx, chosenPos);
			return this.Controller.PopAndProcessGameActionAsync(this, action, UndoTrackingMode.TrackUndoBeforeAction);
		}


		private Task ChooseTargetLocation(CardAbility ability)
		{
			// The ability supplies its own valid positions and target prompt, with a default
			// instruction when its Instruction is null.
			return this.Controller.PushStateAsync(new DeterminePositionState(this.ServiceProvider, ability.ValidPositions, ability.Instruction ?? "Choose target location", ability.GetTargetInstruction, "There are no valid targets. Click anywhere on the board to cancel."));
		}

		private Task EndTurn()
		{
			this.ViewService.HideSmallEventView();
			return this.Controller.PopAndProcessGameActionAsync(this, new EndTurnAction(), UndoTrackingMode.TrackUndoBeforeAction);
		}
	}
}
