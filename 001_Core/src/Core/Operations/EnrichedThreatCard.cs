/*
 * Result holding an enriched card, the names of its instigating characters as plain strings, and
 * any new characters as full StoryCharacterDetails. All three are readonly and set once by the
 * constructor.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Core.Operations {
    public class EnrichedThreatCard {

        public readonly EnrichedCardDetails Card;
        public readonly ImmutableArray<string> InstigatingCharacters;
        public readonly ImmutableArray<StoryCharacterDetails> NewCharacters;

        public EnrichedThreatCard(EnrichedCardDetails card, ImmutableArray<string> instigatingCharacters,
                                  ImmutableArray<StoryCharacterDetails> newCharacters) {
            Card = card;
            InstigatingCharacters = instigatingCharacters;
            NewCharacters = newCharacters;
        }

    }
}
