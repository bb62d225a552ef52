/*
 * Carries a discarded card's view and whether that card had been played; base defaults leave pause
 * off and the lists empty.
 */
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.StateChanges;
using Telmetra.Thronedream.ViewModel.State;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class CardDiscardedStateChange : ViewStateChange
    {
        public readonly CardView Card;
        public readonly bool CardWasPlayed;
        public CardDiscardedStateChange(CardView card, bool cardWasPlayed)
        {
            Card = card;
            CardWasPlayed = cardWasPlayed;
        }
    }
}
