/*
 * Effect holding one integer Amount, readonly and assigned only in the constructor.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class DealDamageToUnitsInCurrentLocationEffectCore : IEffectCore {

        public readonly int Amount;

        public DealDamageToUnitsInCurrentLocationEffectCore(int amount) {
            Amount = amount;
        }

    }
}
