/*
 * Stores one possible result of an event. It holds two sentences of text, an image URL, the
 * effects to apply, and the character and non-character story elements it relates to. All members
 * are set by the constructor, and only Polarity can be changed afterwards.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Events
{
    /// <summary>
    /// Data class that describes one of the potential outcomes of an event.
    /// </summary>
    public class EventOutcome
    {
        /// <summary>
        /// An index, not an object reference, so the caller must resolve it against its own list of
        /// story characters.
        /// </summary>
        public int RelatedStoryCharacterIdx { get; }
        public string FirstSentence { get; }
        public string SecondSentence { get; }
        public string ImageURL { get; }
        public ImmutableArray<IEventEffect> Effects { get; }
        public ImmutableArray<IVisibleStoryElement> RelatedCharacters { get; }
        public ImmutableArray<IVisibleStoryElement> RelatedNonCharacterCards { get; }
        /// <summary>
        /// The only member with a public setter, so code holding the outcome can change its
        /// polarity after construction.
        /// </summary>
        public int Polarity { get; set; }

        public EventOutcome(int relatedStoryCharacterIdx, string firstSentence, string secondSentence, string imageURL, ImmutableArray<IEventEffect> effects, ImmutableArray<IVisibleStoryElement> relatedCharacters, ImmutableArray<IVisibleStoryElement> relatedNonCharacterCards, int polarity)
        {
            RelatedStoryCharacterIdx = relatedStoryCharacterIdx;
            FirstSentence = firstSentence;
            SecondSentence = secondSentence;
            ImageURL = imageURL;
            Effects = effects;
            RelatedCharacters = relatedCharacters;
            RelatedNonCharacterCards = relatedNonCharacterCards;
            Polarity = polarity;
        }
    }
}
