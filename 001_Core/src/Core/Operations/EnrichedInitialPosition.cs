/*
 * Result pairing the enriched details of the initial card with the story characters that start the
 * game. Both are readonly and set once.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Core.Operations {
    public class EnrichedInitialPosition {

        public readonly EnrichedCardDetails InitialCard;
        public readonly ImmutableArray<StoryCharacterDetails> InitialCharacters;

        public EnrichedInitialPosition(EnrichedCardDetails initialCard, ImmutableArray<StoryCharacterDetails> initialCharacters) {
            InitialCard = initialCard;
            InitialCharacters = initialCharacters;
        }

    }
}
