/*
 * Holds what a view needs to show one character's loyalty change: the card's ID, its board
 * position and whether the change is positive, along with the base class's flag for pausing
 * afterwards.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.ViewModel.StateChanges;

namespace Telmetra.Thronedream.StateChanges.Views
{
    public class CharacterLoyaltyModifiedViewStateChange : ViewStateChange
    {
        public readonly int CardID;
        public readonly BoardPos BoardPosition;
        public readonly bool IsPositive;

        public CharacterLoyaltyModifiedViewStateChange(bool pauseAfterShowingChange, int cardID, BoardPos boardPosition, bool isPositive)
            : base(pauseAfterShowingChange)
        {
            CardID = cardID;
            BoardPosition = boardPosition;
            IsPositive = isPositive;
        }

    }
}
