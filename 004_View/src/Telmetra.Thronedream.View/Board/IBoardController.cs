/*
 * The board view contract. It raises mouse events for cells and cards, redraws from a ViewState
 * and applies highlights and material tints to each part of a cell. It also maps board positions
 * to world points and XZ rectangles, and runs awaitable animations. Tokens are addressed by card
 * ID, except in the movement and removal animations, which take the token's index in its cell.
 */
using System;
using System.Threading.Tasks;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;

namespace Telmetra.Thronedream.View.Board
{
    /// <summary>
    /// The 3D board: its cells, tokens, highlights and animations.
    /// </summary>
    public interface IBoardController
    {
        event Action EmptySpaceClicked;
        event Action<CardView> CardClicked;
        event Action<CardView> OnCardMouseEnter;
        event Action<CardView> OnCardMouseExit;
        event Action<BoardPos> OnCellMouseEnter;
        event Action<BoardPos> OnCellMouseExit;
        event Action<BoardPos> OnCellMouseDown;

        void Show();
        void Hide();

        void ResetBoard();
        void UpdateBoard(ViewState viewState);

        /// <summary>
        /// The Highlight methods set highlight colours and the Update MaterialColor methods tint
        /// materials, each for a cell's location, condition or one token.
        /// ClearCellAndTokenHighlights and ResetCellMaterialColors undo these two kinds separately.
        /// </summary>
        void HighlightCell(BoardPos pos, Color color);
        void HighlightCellLocation(BoardPos pos, Color color);
        void UpdateCellLocationMaterialColor(BoardPos pos, Color color);
        void HighlightCellCondition(BoardPos pos, Color color);
        void UpdateCellConditionMaterialColor(BoardPos pos, Color color);
        void HighlightCellToken(BoardPos pos, int cardID, Color color);
        void UpdateCellTokenMaterialColor(BoardPos pos, int cardID, Color color);
        void ClearCellAndTokenHighlights();
        void ResetCellMaterialColors();

        Vector3 GetWorldPoint(BoardPos pos);
        /// <summary>
        /// The location rectangle takes whether the cell also holds a condition, so the location's
        /// area can differ in that case.
        /// </summary>
        Rect GetLocationXZQuad(BoardPos pos, bool hasCondition);
        Rect GetConditionXZQuad(BoardPos pos);
        Rect GetTokenXZQuad(BoardPos pos, int tokenID);

        /// <summary>
        /// Movement takes the source cell's view from before the move and the target cell's view
        /// from after it, plus the moving token's index in the source cell.
        /// </summary>
        Task AnimateTokenMovementAsync(BoardPos sourcePos, CellView preMoveSourceView, int srcTokenIdx, BoardPos targetPos, CellView postMoveTargetView);
        Task AnimateTokenBeingPlayedAsync(BoardPos targetPos, CellView postPlayTargetView);
        Task AnimateLocationBeingPlayedAsync(BoardPos targetPos, CellView postPlayTargetView);
        Task AnimateConditionBeingPlayedAsync(BoardPos targetPos, CellView postPlayTargetView);
        /// <summary>
        /// Removal takes the card type of the removed token along with its index.
        /// </summary>
        Task AnimateTokenBeingRemovedAsync(BoardPos sourcePos, int srcTokenIdx, CardType cardType);
        Task AnimateTokenBeingExertedAsync(BoardPos pos, int tokenCardID);
        Task AnimateTokenBeingUnExertedAsync(BoardPos pos, int tokenCardID);
        Task AnimateLocationBeingExertedAsync(BoardPos pos);
        Task AnimateLocationBeingUnExertedAsync(BoardPos pos);
        Task AnimateConditionBeingExertedAsync(BoardPos pos);
        Task AnimateConditionBeingUnExertedAsync(BoardPos pos);
        Task AnimateTokenPulseHighlightAsync(BoardPos pos, int tokenCardID, Color color);
        Task AnimateTokenConicalParticleBurstAsync(BoardPos pos, int tokenCardID, Color color, bool isReversed);
        Task AnimateCellPulseHighlightAsync(BoardPos pos, Color color);
        Task AnimateCellConicalParticleBurstAsync(BoardPos pos, Color color, bool isReversed);
    }
}
