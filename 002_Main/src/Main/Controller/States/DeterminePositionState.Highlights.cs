/*
 * Handles the pointer entering a board cell while a position is being chosen. Every candidate cell
 * is highlighted again first. Then the hovered cell, if it is a candidate, is either lit white
 * with its instruction or has its invalidity explanation shown in colour. Otherwise the general
 * instruction is shown.
 */
using System.Linq;
using System.Threading.Tasks;
using Telmetra.Thronedream.Core;
using UnityEngine;

namespace Telmetra.Thronedream.Main.Controller.States
{
    internal partial class DeterminePositionState
    {
        /// <summary>Highlights the hovered candidate and names what choosing it does, or why it can't be chosen.</summary>
        public Task OnCellMouseEnter(BoardPos pos)
        {
            HoveredPos = pos;
            // Redrawing all candidates first removes the white highlight left on the previously
            // hovered cell.
            ResetHighlights();

            // Only the first entry for this position is used below, so any later duplicates in
            // CandidatePositions have no effect.
            var candidates = CandidatePositions.Where(cp => cp.Item1 == pos).ToList();
            if (candidates.Count == 0)
            {
                ShowInstruction();
                return Task.CompletedTask;
            }

            // ValidityExplanation is tested directly as a condition, and its Explanation is read
            // only when that test fails.
            var validity = candidates[0].Item2;
            if (validity)
            {
                ViewService.HighlightCell(pos, Color.white);
                var location = BoardService.GetLocationCard(GameStateReadOnlyContainer.GameState, pos);
                // If GetTargetInstruction is null, or it returns null for this location, the
                // general Instruction is shown instead.
                ViewService.ShowPrimaryAction(null, GetTargetInstruction?.Invoke(location) ?? Instruction, null);
            }
            else if (!string.IsNullOrEmpty(validity.Explanation))
            {
                // The explanation is wrapped in a rich-text colour tag. For a pure red
                // InvalidityColor, ToHtmlStringRGB gives FF0000, so the text becomes
                // <color=#FF0000>explanation</color>.
                ViewService.ShowPrimaryAction(null, $"<color=#{ColorUtility.ToHtmlStringRGB(InvalidityColor)}>{validity.Explanation}</color>", null);
            }
            else
            {
                // An invalid candidate with no explanation falls back to the general instruction,
                // just as a cell that is not a candidate does.
                ShowInstruction();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Leaves the board showing only the candidate highlights; this runs on every hover before
        /// the hovered cell gets its own highlight.
        /// </summary>
        private void ResetHighlights()
        {
            ViewService.ClearCellAndTokenHighlights();
            foreach (var candidate in CandidatePositions)
            {
                HighlightCell(candidate);
            }
        }
    }
}
