/*
 * Holds the title, text and image URL of an end-game event, set once at construction and never
 * changed.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class EnrichedEndGameEventDetails {

        public readonly string Title;
        public readonly string Text;
        public readonly string ImageURL;

        public EnrichedEndGameEventDetails(string title, string text, string imageURL) {
            Title = title;
            Text = text;
            ImageURL = imageURL;
        }

    }
}
