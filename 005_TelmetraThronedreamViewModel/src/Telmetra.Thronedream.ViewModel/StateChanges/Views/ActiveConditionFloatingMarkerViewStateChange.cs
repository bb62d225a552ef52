/*
 * Carries a floating marker's text and concept for an active condition identified by card ID. The
 * base defaults leave pause off and all lists empty.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.ViewModel.State;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class ActiveConditionFloatingMarkerViewStateChange : ViewStateChange
    {
        public readonly int CardID;
        public readonly string Text;
        public readonly FloatingMarkerConcept Concept;

        public ActiveConditionFloatingMarkerViewStateChange(int cardID, string text, FloatingMarkerConcept concept)
        {
            CardID = cardID;
            Text = text;
            Concept = concept;
        }
    }
}
