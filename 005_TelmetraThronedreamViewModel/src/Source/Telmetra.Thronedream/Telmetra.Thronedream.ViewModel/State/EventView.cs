/*
 * Immutable description of an event screen with a title and two choice sides. Each side carries
 * its own artwork path, choice text, effect and resolution strings, and separate lists of
 * character and non-character story elements. ActView.ToEventView builds one with only the first
 * side's artwork and text filled, so consumers can receive null second-side strings and empty
 * lists.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.ViewModel.State
{
    public class EventView
    {
        public readonly string Title;
        public readonly string FirstArtworkFilePath;
        public readonly string FirstChoiceText;
        public readonly string FirstChoiceEffects;
        public readonly string FirstChoiceResolution;
        public readonly ImmutableArray<VisibleStoryElementView> FirstCharacters;
        public readonly ImmutableArray<VisibleStoryElementView> FirstNonCharacters;
        public readonly string SecondArtworkFilePath;
        public readonly string SecondChoiceText;
        public readonly string SecondChoiceEffects;
        public readonly string SecondChoiceResolution;
        public readonly ImmutableArray<VisibleStoryElementView> SecondCharacters;
        public readonly ImmutableArray<VisibleStoryElementView> SecondNonCharacters;

        /// <summary>
        /// Arguments are stored as passed with no null checks. Each ImmutableArray field keeps
        /// whatever value it is given, including a default array rather than Empty.
        /// </summary>
        public EventView(string title, string firstArtworkFilePath, string firstChoiceText, string firstChoiceEffects, string firstChoiceResolution, ImmutableArray<VisibleStoryElementView> firstCharacters, ImmutableArray<VisibleStoryElementView> firstNonCharacters, string secondArtworkFilePath, string secondChoiceText, string secondChoiceEffects, string secondChoiceResolution, ImmutableArray<VisibleStoryElementView> secondCharacters, ImmutableArray<VisibleStoryElementView> secondNonCharacters)
        {
            Title = title;
            FirstArtworkFilePath = firstArtworkFilePath;
            FirstChoiceText = firstChoiceText;
            FirstChoiceEffects = firstChoiceEffects;
            FirstChoiceResolution = firstChoiceResolution;
            FirstCharacters = firstCharacters;
            FirstNonCharacters = firstNonCharacters;
            SecondArtworkFilePath = secondArtworkFilePath;
            SecondChoiceText = secondChoiceText;
            SecondChoiceEffects = secondChoiceEffects;
            SecondChoiceResolution = secondChoiceResolution;
            SecondCharacters = secondCharacters;
            SecondNonCharacters = secondNonCharacters;
        }
    }
}
