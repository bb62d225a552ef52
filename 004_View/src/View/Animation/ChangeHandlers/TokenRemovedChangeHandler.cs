/*
 * Forwards a token removal change (its board position, token index and card type) to the board
 * controller's removal animation, then registers that task with the animation service and awaits
 * it until it finishes.
 */
using System.Threading.Tasks;
using Telmetra.Thronedream.View.Board;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

namespace Telmetra.Thronedream.View.Animation.ChangeHandlers
{
    internal class TokenRemovedChangeHandler : ChangeHandler<TokenRemovedStateChange>
    {
        private readonly IBoardController BoardController;

        public TokenRemovedChangeHandler(IAnimationService animationService, IBoardController boardController) : base(animationService)
        {
            this.BoardController = boardController;
        }

        public override async Task Handle(TokenRemovedStateChange stateChange)
        {
            await AnimationService.RegisterAnimation(BoardController.AnimateTokenBeingRemovedAsync(stateChange.BoardPos, stateChange.TokenIdx, stateChange.CardType));
        }
    }
}
