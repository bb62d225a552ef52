/*
 * Effect holding a single integer Amount, readonly after construction.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class DealDamageToCurrentLocationEffectCore : IEffectCore {

        public readonly int Amount;

        public DealDamageToCurrentLocationEffectCore(int amount) {
            Amount = amount;
        }

    }
}
