using System.Collections.Immutable;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using System.Threading.Tasks;
using Telmetra.Thronedream.Main.Controller.EventHandlers;
using Telmetra.Thronedream.Model.Abilities;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Zones.Board;
using UnityEngine;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Services;
using BoardPos = Telmetra.Thronedream.Core.BoardPos;

namespace Telmetra.Thronedream.Main.Controller.States
{
    /// <summary>
    /// This state is entered when we are in the middle of a movement
    /// to ask the player to pick a position from a set of possible positions
    ///
    /// This state will also handle the action of "re-dismissing" the popup back into UI. In general
    /// any of these states can get popped "back into" the game if a game action needs to be pushed.
    /// </summary>
    internal partial class DeterminePositionState : InteractionState,
                                            IOnBoardCardMouseEnterHandler,
                                            IOnBoardCardMouseExitHandler,
                                            IOnCellMouseEnterHandler,
                                            IOnCellMouseExitHandler,
                                            IOnBoardEmptySpaceClickedHandler,
                                            IOnCardMouseDownHandler,
                                            IOnCellMouseDownHandler
    {
        /// <summary>
        /// Each candidate pairs a position with a ValidityExplanation that is tested as a
        /// condition; only true entries may be chosen. Invalid candidates stay in the array so they
        /// can be shown in red.
        /// </summary>
        public DeterminePositionState(System.IServiceProvider serviceProvider,
                                      ImmutableArray<(BoardPos, ValidityExplanation)> candidatePositions,
                                      string instruction,
                                      CardAbility.GetSpecificTargetInstruction getSpecificTargetInstruction,
                                      string noValidPositionsInstruction)
            : base(serviceProvider)
        {
            CandidatePositions = candidatePositions;
            Instruction = instruction;
            GetTargetInstruction = getSpecificTargetInstruction;
            NoValidPositionsInstruction = noValidPositionsInstruction;
            this.ViewParameters = serviceProvider.GetRequiredService<IViewParameters>();
            this.CoroutineService = serviceProvider.GetRequiredService<ICoroutineService>();
            this.BoardService = serviceProvider.GetRequiredService<IBoardService>();
            this.GameStateReadOnlyContainer = serviceProvider.GetRequiredService<IGameStateReadOnlyContainer>();
        }

        private readonly IViewParameters ViewParameters;
        private readonly ICoroutineService CoroutineService;
        private readonly IBoardService BoardService;
        private readonly IGameStateReadOnlyContainer GameStateReadOnlyContainer;
        private static readonly Color InvalidityColor = new Color(1, .5f, .25f);
        private readonly string Instruction;
        private readonly CardAbility.GetSpecificTargetInstruction GetTargetInstruction;
        private readonly string NoValidPositionsInstruction;

        private readonly ImmutableArray<(BoardPos, ValidityExplanation)> CandidatePositions;

        /// <summary>
        /// Undefined whenever no cell is hovered; the delayed instruction check reads it.
        /// </summary>
        private BoardPos HoveredPos;

        public override Task OnEnterAsync()
        {
            ResetHighlights();
            ShowInstruction();
            return Task.CompletedTask;
        }

        public Task OnBoardCardMouseEnter(Card card)
        {
            // Hovering a board card counts as hovering its cell.
            return OnCellMouseEnter(card.BoardPosition);
        }

        public Task OnBoardCardMouseExit(Card card)
        {
            return OnCellMouseExit(card.BoardPosition);
        }

        public Task OnCellMouseExit(BoardPos pos)
        {
            // Cleared before the delayed call, so only a hover set again within the delay keeps
            // the default instruction from coming back.
            HoveredPos = BoardPos.Undefined;
            ResetHighlights();

            // When resetting highlights, if we hover over a position that is invalid,
            // we are resetting the highlight at the same time. This could lead to invalid highlight being
            // shown but no instruction to match. So we defer this a bit longer until our reaction time passes.
            CoroutineService.DelayedCall(
                ViewParameters.HoverReaction_Delay,
                () =>
                {
                    // Skipped if another cell was entered before the delay ran out.
                    if (HoveredPos == BoardPos.Undefined) {
                        ShowInstruction();
                    }
                });

            return Task.CompletedTask;
        }

        public Task OnBoardEmptySpaceClicked()
        {
            // A click on empty space cancels: highlights are cleared, the action is hidden, and
            // the state pops with null.
            ViewService.ClearCellAndTokenHighlights();
            ViewService.HidePrimaryAction();
            return this.Controller.PopStateAsync(this, null);
        }

        public Task OnCardMouseDown(Card card)
        {
            // Only a card in the Void zone forwards its board position as a cell click. Clicks on
            // cards in any other zone do nothing.
            return card.Zone == CardZone.Void ? OnCellMouseDown(card.BoardPosition) : Task.CompletedTask;
        }

        public Task OnCellMouseDown(BoardPos pos)
        {
            // Assert the position is actually a candidate position to match.
            // This should always be the case.
            if (CandidatePositions.Any(cp => cp.Item1 == pos && cp.Item2)) {
                ViewService.ClearCellAndTokenHighlights();
                ViewService.HidePrimaryAction();
                // The chosen BoardPos is the result handed back, boxed as object.
                return this.Controller.PopStateAsync(this, pos);
            }

            ViewService.ClearCellAndTokenHighlights();
            ViewService.HidePrimaryAction();
            return this.Controller.PopStateAsync(this, null);
        }

        private void HighlightCell((BoardPos,ValidityExplanation) cell)
        {
            // Yellow for a choosable position, red for one that is listed but invalid.
            if (cell.Item2) {
                ViewService.HighlightCell(cell.Item1, Color.yellow);
            } else  {
                ViewService.HighlightCell(cell.Item1, Color.red);
            }
        }

        private void ShowInstruction()
        {
            // With no valid candidate, including an empty array, the fallback instruction replaces
            // the normal one.
            var instruction = CandidatePositions.Any(c => c.Item2)
                ? Instruction
                : NoValidPositionsInstruction;
            ViewService.ShowPrimaryAction(null, instruction, null);
        }
    }
}
