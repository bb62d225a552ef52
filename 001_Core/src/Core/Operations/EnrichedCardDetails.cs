/*
 * Holds a card's generated name, flavour text, image URL, per-effect enrichments and optional
 * event text as immutable data.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Core.Operations {
    public class EnrichedCardDetails {

        public readonly string Name;
        public readonly string FlavourText;

        public readonly string ImageUrl;

        public readonly ImmutableArray<EffectSpecificEnrichment> EnrichedEffects;

        public readonly string EventText;

        /// <summary>
        /// eventText defaults to null, so callers without event text can omit it.
        /// </summary>
        public EnrichedCardDetails(string name, string flavourText, string imageUrl,
                                   ImmutableArray<EffectSpecificEnrichment> enrichedEffects,
                                   string eventText = null) {
            Name = name;
            FlavourText = flavourText;
            ImageUrl = imageUrl;
            EnrichedEffects = enrichedEffects;
            EventText = eventText;
        }

        /// <summary>
        /// Copies every other field, EventText included, into a new instance that carries the given
        /// image URL.
        /// </summary>
        public EnrichedCardDetails WithImageUrl(string imageUrl) {
            return new EnrichedCardDetails(Name, FlavourText, imageUrl, EnrichedEffects, EventText);
        }

    }
}
