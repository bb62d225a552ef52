/*
 * Describes a token moving between cells. It holds the source cell's view before the move, the
 * token's index in that cell and the target cell's view after the move, and the caller chooses the
 * pause.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.ViewModel.State;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class TokenMovementStateChange : ViewStateChange
    {
        public readonly CellView PreMoveSourceView;
        public readonly BoardPos SourcePos;
        /// <summary>
        /// This is an index into PreMoveSourceView's token list, found by matching card IDs when
        /// the move is mapped.
        /// </summary>
        public readonly int SrcTokenIdx;
        public readonly CellView PostMoveTargetView;
        public readonly BoardPos TargetPos;

        public TokenMovementStateChange(
            CellView preMoveSourceView,
            BoardPos sourcePos,
            int srcTokenIdx,
            CellView postMoveTargetView,
            BoardPos targetPos,
            bool pauseAfterShowingChange) :
            base(pauseAfterShowingChange)
        {
            PreMoveSourceView = preMoveSourceView;
            SourcePos = sourcePos;
            SrcTokenIdx = srcTokenIdx;
            PostMoveTargetView = postMoveTargetView;
            TargetPos = targetPos;
        }
    }
}
