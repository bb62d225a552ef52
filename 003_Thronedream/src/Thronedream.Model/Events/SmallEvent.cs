/*
 * Holds a piece of event text together with the story elements it shows as characters; both are
 * set once at construction.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Events
{
    public class SmallEvent
    {
        public readonly string Text;
        public readonly ImmutableArray<IVisibleStoryElement> Characters;

        public SmallEvent(string text, ImmutableArray<IVisibleStoryElement> characters)
        {
            this.Text = text;
            this.Characters = characters;
        }
    }
}
