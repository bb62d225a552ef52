/*
 * Carries small event text tied to an active condition by card ID; pause stays off.
 */
namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class SmallEventOnActiveConditionViewStateChange : ViewStateChange
    {
        public readonly string Text;
        public readonly int CardID;

        public SmallEventOnActiveConditionViewStateChange(string text, int cardID)
        {
            Text = text;
            CardID = cardID;
        }
    }
}
