/*
 * Carries only a text for a small event; base defaults leave pause off.
 */
namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class NonBlockingSmallEventViewStateChange : ViewStateChange
    {
        public readonly string Text;

        public NonBlockingSmallEventViewStateChange(string text)
        {
            Text = text;
        }
    }
}
