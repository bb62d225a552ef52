/*
 * Carries floating marker text and concept shown over one token, which is located by board
 * position and token ID; pause stays off.
 */
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class TokenFloatingMarkerViewStateChange : ViewStateChange
    {
        public readonly BoardPos BoardPosition;
        public readonly int TokenID;
        public readonly string Text;
        public readonly FloatingMarkerConcept Concept;

        public TokenFloatingMarkerViewStateChange(BoardPos boardPosition, int tokenID, string text, FloatingMarkerConcept concept)
        {
            BoardPosition = boardPosition;
            TokenID = tokenID;
            Text = text;
            Concept = concept;
        }
    }
}
