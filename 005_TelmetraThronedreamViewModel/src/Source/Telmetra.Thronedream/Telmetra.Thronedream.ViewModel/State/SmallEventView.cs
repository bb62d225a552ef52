/*
 * Short event text together with the story-element views of the characters involved, both fixed at
 * construction.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.ViewModel.State
{
    public class SmallEventView
    {
        public readonly string Text;
        public readonly ImmutableArray<VisibleStoryElementView> Characters;

        public SmallEventView(string text, ImmutableArray<VisibleStoryElementView> characters)
        {
            Text = text;
            Characters = characters;
        }
    }
}
