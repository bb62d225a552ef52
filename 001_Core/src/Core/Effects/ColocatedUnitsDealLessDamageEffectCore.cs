/*
 * Effect holding an EffectsSameSide flag and a card ID. Both are readonly and set once in the
 * constructor, and no logic lives here.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class ColocatedUnitsDealLessDamageEffectCore : IEffectCore {

        public readonly bool EffectsSameSide;
        public readonly int NearSpecificCardID;

        public ColocatedUnitsDealLessDamageEffectCore(bool effectsSameSide, int nearSpecificCardID) {
            EffectsSameSide = effectsSameSide;
            NearSpecificCardID = nearSpecificCardID;
        }

    }
}
