/*
 * Effect holding one location ID, readonly and assigned only in the constructor.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class UnitHealsAdditionalDamagePerTurnEffectCore : IEffectCore {

        public readonly int SpecificLocationID;

        public UnitHealsAdditionalDamagePerTurnEffectCore(int specificLocationID) {
            SpecificLocationID = specificLocationID;
        }

    }
}
