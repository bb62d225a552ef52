/*
 * Result holding two parallel continuations, each with a first and second sentence, an image URL
 * and a list of character names. It also holds a list of new characters with full details. All
 * fields are readonly and assigned in constructor order.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Core.Operations {
    public class EnrichedEventDetails {

        public readonly string FirstContinuationFirstSentence;
        public readonly string FirstContinuationSecondSentence;
        public readonly string FirstContinuationImageURL;
        /// <summary>
        /// ImmutableArray is a struct, so a default argument is stored as is and throws when
        /// enumerated. Callers wanting no names should pass an empty array instead.
        /// </summary>
        public readonly ImmutableArray<string> FirstContinuationCharacters;

        public readonly string SecondContinuationFirstSentence;
        public readonly string SecondContinuationSecondSentence;
        public readonly string SecondContinuationImageURL;
        public readonly ImmutableArray<string> SecondContinuationCharacters;

        /// <summary>
        /// Continuations name characters only as strings, while newly introduced characters carry
        /// full StoryCharacterDetails with description and image.
        /// </summary>
        public readonly ImmutableArray<StoryCharacterDetails> NewCharacters;

        public EnrichedEventDetails(string firstContinuationFirstSentence, string firstContinuationSecondSentence,
                                    string firstContinuationImageURL, ImmutableArray<string> firstContinuationCharacters,
                                    string secondContinuationFirstSentence, string secondContinuationSecondSentence,
                                    string secondContinuationImageURL, ImmutableArray<string> secondContinuationCharacters,
                                    ImmutableArray<StoryCharacterDetails> newCharacters) {
            FirstContinuationFirstSentence = firstContinuationFirstSentence;
            FirstContinuationSecondSentence = firstContinuationSecondSentence;
            FirstContinuationImageURL = firstContinuationImageURL;
            FirstContinuationCharacters = firstContinuationCharacters;
            SecondContinuationFirstSentence = secondContinuationFirstSentence;
            SecondContinuationSecondSentence = secondContinuationSecondSentence;
            SecondContinuationImageURL = secondContinuationImageURL;
            SecondContinuationCharacters = secondContinuationCharacters;
            NewCharacters = newCharacters;
        }

    }
}
