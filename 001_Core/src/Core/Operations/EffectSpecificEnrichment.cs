/*
 * Attaches enrichment text to one effect, identified by its index, as an immutable pair.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class EffectSpecificEnrichment {

        public readonly int EffectIndex;
        public readonly string Enrichment;

        public EffectSpecificEnrichment(int effectIndex, string enrichment) {
            EffectIndex = effectIndex;
            Enrichment = enrichment;
        }

    }
}
