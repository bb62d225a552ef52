/*
 * Forwards a token movement change to the board controller's movement animation, passing the
 * source position and its pre-move view, the moved token's index, the target position and its
 * post-move view; the task is registered with the animation service and awaited.
 */
using System.Threading.Tasks;
using Telmetra.Thronedream.View.Board;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

namespace Telmetra.Thronedream.View.Animation.ChangeHandlers
{
    internal class TokenMovementChangeHandler : ChangeHandler<TokenMovementStateChange>
    {
        private readonly IBoardController BoardController;

        public TokenMovementChangeHandler(IAnimationService animationService, IBoardController boardController) : base(animationService)
        {
            this.BoardController = boardController;
        }

        public override async Task Handle(TokenMovementStateChange stateChange)
        {
            await AnimationService.RegisterAnimation(BoardController.AnimateTokenMovementAsync(stateChange.SourcePos, stateChange.PreMoveSourceView, stateChange.SrcTokenIdx, stateChange.TargetPos, stateChange.PostMoveTargetView));
        }
    }
}
