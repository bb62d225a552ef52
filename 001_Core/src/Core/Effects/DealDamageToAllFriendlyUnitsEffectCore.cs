/*
 * Effect holding a single integer Amount, readonly after construction.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class DealDamageToAllFriendlyUnitsEffectCore : IEffectCore {

        public readonly int Amount;

        public DealDamageToAllFriendlyUnitsEffectCore(int amount) {
            Amount = amount;
        }

    }
}
