/*
 * Carries the discarded active condition's card view; base defaults apply, so there is no pause
 * and the lists are empty.
 */
using Telmetra.Thronedream.ViewModel.State;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class ActiveConditionDiscardedStateChange : ViewStateChange
    {
        public readonly CardView Card;

        public ActiveConditionDiscardedStateChange(CardView card)
        {
            Card = card;
        }
    }
}
