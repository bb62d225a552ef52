/*
 * Result wrapping an array of enriched card details, readonly after construction.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Core.Operations {
    public class EnrichedPlanningCards {

        public readonly ImmutableArray<EnrichedCardDetails> Cards;

        public EnrichedPlanningCards(ImmutableArray<EnrichedCardDetails> cards) {
            Cards = cards;
        }

    }
}
