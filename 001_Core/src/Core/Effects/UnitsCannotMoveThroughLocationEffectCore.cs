/*
 * Effect holding two independent flags, one for player units and one for threat units. Both are
 * readonly and set once, and they may be true or false in any combination.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class UnitsCannotMoveThroughLocationEffectCore : IEffectCore {

        public readonly bool EffectsPlayerUnits;
        public readonly bool EffectsThreatUnits;

        public UnitsCannotMoveThroughLocationEffectCore(bool effectsPlayerUnits, bool effectsThreatUnits) {
            EffectsPlayerUnits = effectsPlayerUnits;
            EffectsThreatUnits = effectsThreatUnits;
        }

    }
}
