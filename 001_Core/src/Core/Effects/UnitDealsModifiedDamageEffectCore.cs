/*
 * Effect holding one integer Amount, readonly after construction.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class UnitDealsModifiedDamageEffectCore : IEffectCore {

        public readonly int Amount;

        public UnitDealsModifiedDamageEffectCore(int amount) {
            Amount = amount;
        }

    }
}
