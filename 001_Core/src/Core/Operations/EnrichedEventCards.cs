/*
 * Wraps an immutable array of enriched card details for event cards.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Core.Operations {
    public class EnrichedEventCards {

        public readonly ImmutableArray<EnrichedCardDetails> Cards;

        public EnrichedEventCards(ImmutableArray<EnrichedCardDetails> cards) {
            Cards = cards;
        }

    }
}
