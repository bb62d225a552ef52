/*
 * Carries small event text tied to a board position and to the card there, along with that card's
 * ID, an ownership flag and its card type. Base defaults leave pause off and all lists empty.
 */
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class SmallEventOnBoardViewStateChange : ViewStateChange
    {
        public readonly string Text;
        public readonly BoardPos RelatedBoardPosition;
        public readonly int CardID;
        public readonly bool IsOwnedByPlayer;
        public readonly CardType CardType;

        public SmallEventOnBoardViewStateChange(
            string text,
            BoardPos relatedBoardPosition,
            int cardID,
            bool isOwnedByPlayer,
            CardType cardType)
        {
            Text = text;
            RelatedBoardPosition = relatedBoardPosition;
            CardID = cardID;
            IsOwnedByPlayer = isOwnedByPlayer;
            CardType = cardType;
        }
    }
}
