/*
 * Carries the card view of a newly played active condition; base defaults give no pause and no
 * added paths.
 */
using Telmetra.Thronedream.ViewModel.State;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class ActiveConditionPlayedStateChange : ViewStateChange
    {
        public readonly CardView Card;

        public ActiveConditionPlayedStateChange(CardView card)
        {
            Card = card;
        }
    }
}
