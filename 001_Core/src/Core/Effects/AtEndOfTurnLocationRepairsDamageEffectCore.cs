/*
 * Effect holding a UseAdditionalLanguage flag and a location ID. Both are readonly, set only by
 * the constructor, and the class has no behavior of its own.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class AtEndOfTurnLocationRepairsDamageEffectCore : IEffectCore {

        public readonly bool UseAdditionalLanguage;
        public readonly int SpecificLocationID;

        public AtEndOfTurnLocationRepairsDamageEffectCore(bool useAdditionalLanguage, int specificLocationID) {
            UseAdditionalLanguage = useAdditionalLanguage;
            SpecificLocationID = specificLocationID;
        }

    }
}
