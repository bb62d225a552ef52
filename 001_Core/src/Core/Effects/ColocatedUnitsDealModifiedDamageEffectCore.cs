/*
 * Effect holding one flag, EffectsPlayerUnits, readonly and fixed at construction.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class ColocatedUnitsDealModifiedDamageEffectCore : IEffectCore {

        public readonly bool EffectsPlayerUnits;

        public ColocatedUnitsDealModifiedDamageEffectCore(bool effectsPlayerUnits) {
            EffectsPlayerUnits = effectsPlayerUnits;
        }

    }
}
