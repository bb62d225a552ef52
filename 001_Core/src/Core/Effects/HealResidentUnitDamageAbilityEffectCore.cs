/*
 * Effect holding an integer amount and a ResourceAmount cost. Both are readonly and set once by
 * the constructor.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class HealResidentUnitDamageAbilityEffectCore : IEffectCore {

        public readonly int Amount;
        public readonly ResourceAmount Cost;

        public HealResidentUnitDamageAbilityEffectCore(int amount, ResourceAmount cost) {
            Amount = amount;
            Cost = cost;
        }

    }
}
