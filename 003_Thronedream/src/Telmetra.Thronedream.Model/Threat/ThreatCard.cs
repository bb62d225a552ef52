/*
 * Pairs a threat's card with its related story elements. Both fields are readonly, so WithCard
 * builds a new pair with the other card and the same array, and the original stays unchanged.
 */
using System.Collections.Immutable;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Events;

namespace Telmetra.Thronedream.Model.Threat {
    public class ThreatCard {
        public readonly Card Card;
        public readonly ImmutableArray<IVisibleStoryElement> RelatedCharacters;

        public ThreatCard(Card card, ImmutableArray<IVisibleStoryElement> relatedCharacters) {
            Card = card;
            RelatedCharacters = relatedCharacters;
        }

        public ThreatCard WithCard(Card card) {
            return new ThreatCard(card, RelatedCharacters);
        }
    }
}
