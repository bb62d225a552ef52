/*
 * Marks the local condition at a board position as exerted; base defaults leave pause off.
 */
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class ConditionBecomesExertedStateChange : ViewStateChange
    {
        public readonly BoardPos BoardPosition;

        public ConditionBecomesExertedStateChange(BoardPos boardPosition)
        {
            BoardPosition = boardPosition;
        }
    }
}
