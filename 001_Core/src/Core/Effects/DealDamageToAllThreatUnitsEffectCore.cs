/*
 * Effect holding a single integer Amount, readonly after construction.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class DealDamageToAllThreatUnitsEffectCore : IEffectCore {

        public readonly int Amount;

        public DealDamageToAllThreatUnitsEffectCore(int amount) {
            Amount = amount;
        }

    }
}
