/*
 * Reports a token removed from a board cell, identified by its index in that cell's token list
 * along with its card type; the caller decides the pause.
 */
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class TokenRemovedStateChange : ViewStateChange
    {
        public readonly BoardPos BoardPos;
        public readonly int TokenIdx;
        public readonly CardType CardType;

        public TokenRemovedStateChange(BoardPos boardPos, int tokenIdx, CardType cardType, bool pauseAfterShowingChange) : base(pauseAfterShowingChange)
        {
            BoardPos = boardPos;
            TokenIdx = tokenIdx;
            CardType = cardType;
        }
    }
}
