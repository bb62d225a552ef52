/*
 * Marks a token as exerted, located by board position and card ID, because a cell's token list can
 * hold more than one token.
 */
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class TokenBecomesExertedStateChange : ViewStateChange
    {
        public readonly BoardPos BoardPosition;
        public readonly int TokenCardID;

        public TokenBecomesExertedStateChange(BoardPos boardPosition, int tokenCardID)
        {
            BoardPosition = boardPosition;
            TokenCardID = tokenCardID;
        }
    }
}
