/*
 * Carries a drafted card's view and its draft position. The image paths the view must add go to
 * the base path list, and pause stays off.
 */
using Telmetra.Thronedream.ViewModel.State;
using System.Collections.Generic;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class CardDraftedStateChange : ViewStateChange
    {
        public readonly int DraftPosition;
        public readonly CardView Card;

        public CardDraftedStateChange(IReadOnlyList<string> usedImageFilePaths, int draftPosition, CardView card) : base(usedImageFilePaths)
        {
            DraftPosition = draftPosition;
            Card = card;
        }
    }
}
