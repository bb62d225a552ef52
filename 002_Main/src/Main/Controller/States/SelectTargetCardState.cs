/*
 * Lets the player pick one card on the board from a list of candidates, each paired with a hover
 * text. On entry every candidate's cell is highlighted yellow and the general instruction is
 * shown. Hovering a candidate turns it white and, after a delay, shows its own text. Clicking a
 * candidate on the board clears the highlights and hands a SelectTargetCardAction to the
 * controller, which pops this state.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Main.Controller.EventHandlers;
using Telmetra.Thronedream.Model.Actions;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Telmetra.Thronedream.Main.Controller.States
{
	internal class SelectTargetCardState : InteractionState, 
		IOnBoardCardMouseEnterHandler,
		IOnBoardCardMouseExitHandler,
		IOnCardMouseDownHandler

	{
		private readonly IViewParameters ViewParameters;
		private readonly ICoroutineService CoroutineService;
		private readonly Card SourceCard;
		/// <summary>
		/// Each pair is a selectable card and the text shown while it is hovered.
		/// </summary>
		private readonly IReadOnlyList<(Card,string)> CandidateCards;
		private readonly string Instruction;

		public SelectTargetCardState(IServiceProvider serviceProvider, Card sourceCard, IReadOnlyList<(Card,string)> candidateCards, string instruction) : base(serviceProvider)
		{
			this.SourceCard = sourceCard;
			this.CandidateCards = candidateCards;
			this.Instruction = instruction;
			this.ViewParameters = serviceProvider.GetRequiredService<IViewParameters>();
			this.CoroutineService = serviceProvider.GetRequiredService<ICoroutineService>();
		}

		/// <summary>
		/// Tracks the card under the mouse so delayed callbacks can tell whether the hover they
		/// were scheduled for is still current.
		/// </summary>
		private Card HoveredCard = null;

		public override Task OnEnterAsync()
		{
			for (int i = 0; i < this.CandidateCards.Count; i++)
			{
				Card card = this.CandidateCards[i].Item1;
				// Locations, local conditions and other cards use different highlight calls;
				// tokens are also told apart by card ID.
				if (card.CardType == Core.CardType.Location)
					this.ViewService.HighlightCellLocation(card.BoardPosition, Color.yellow);
				else if (card.CardType == Core.CardType.LocalCondition)
					this.ViewService.HighlightCellCondition(card.BoardPosition, Color.yellow);
				else
					this.ViewService.HighlightCellToken(card.BoardPosition, card.ID, Color.yellow);
			}
			this.ViewService.ShowPrimaryAction(null, this.Instruction);

			return Task.CompletedTask;
		}

		public Task OnBoardCardMouseEnter(Card card)
		{
			this.HoveredCard = card;
			if (this.CandidateCards.Any(c => c.Item1 == card))
			{
				if (card.CardType == Core.CardType.Location)
					this.ViewService.HighlightCellLocation(card.BoardPosition, Color.white);
				else if (card.CardType == Core.CardType.LocalCondition)
					this.ViewService.HighlightCellCondition(card.BoardPosition, Color.white);
				else
					this.ViewService.HighlightCellToken(card.BoardPosition, card.ID, Color.white);

				// After the delay the text changes only if this card is still hovered, so moving
				// quickly across cards never shows an outdated label; with duplicate entries,
				// First picks the earliest text.
				this.CoroutineService.DelayedCall(this.ViewParameters.HoverReaction_Delay, () =>
				{
					if (this.HoveredCard == card)
						this.ViewService.ShowPrimaryAction(null, this.CandidateCards.First(c => c.Item1 == card).Item2);
				});
			}
			else
			{
				// Hovering a card that is not a candidate restores the general instruction, with
				// the same staleness check.
				this.CoroutineService.DelayedCall(this.ViewParameters.HoverReaction_Delay, () =>
				{
					if (this.HoveredCard == card)
						this.ViewService.ShowPrimaryAction(null, this.Instruction);
				});
			}


			return Task.CompletedTask;
		}

		public Task OnBoardCardMouseExit(Card card)
		{
			this.HoveredCard = null;
			if (this.CandidateCards.Any(c => c.Item1 == card))
			{
				if (card.CardType == Core.CardType.Location)
					this.ViewService.HighlightCellLocation(card.BoardPosition, Color.yellow);
				else if (card.CardType == Core.CardType.LocalCondition)
					this.ViewService.HighlightCellCondition(card.BoardPosition, Color.yellow);
				else
					this.ViewService.HighlightCellToken(card.BoardPosition, card.ID, Color.yellow);
			}

			// Runs for every exit, candidate or not, and restores the instruction only if no card
			// is hovered when the delay ends.
			this.CoroutineService.DelayedCall(this.ViewParameters.HoverReaction_Delay, () =>
			{
				if (this.HoveredCard == null)
					this.ViewService.ShowPrimaryAction(null, this.Instruction);
			});

			return Task.CompletedTask;
		}

		public Task OnCardMouseDown(Card card)
		{
			// Clicks on cards outside the board or outside the candidate list are ignored.
			if ( (card.Zone == Core.CardZone.Board) && (this.CandidateCards.Any(c => c.Item1 == card)) )
			{
				this.ViewService.ClearCellAndTokenHighlights();
				this.ViewService.HidePrimaryAction();
				// With no source card, -1 is sent as the source ID.
				var action = new SelectTargetCardAction(this.SourceCard == null ? -1 : this.SourceCard.ID, card.ID);
				return Controller.PopAndProcessGameActionAsync(this, action, UndoTrackingMode.TrackUndoBeforeAction);
			}
			return Task.CompletedTask;
		}

	}
}
