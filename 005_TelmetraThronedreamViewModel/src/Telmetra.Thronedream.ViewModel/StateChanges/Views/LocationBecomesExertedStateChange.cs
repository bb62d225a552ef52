/*
 * Marks the location at a board position as exerted; base defaults leave pause off and the lists
 * empty.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.ViewModel.State;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class LocationBecomesExertedStateChange : ViewStateChange
    {
        public readonly BoardPos BoardPosition;

        public LocationBecomesExertedStateChange(BoardPos boardPosition)
        {
            BoardPosition = boardPosition;
        }
    }
}
