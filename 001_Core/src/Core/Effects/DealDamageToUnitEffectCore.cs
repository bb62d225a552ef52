/*
 * Effect holding one integer Amount, fixed by the constructor.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class DealDamageToUnitEffectCore : IEffectCore {

        public readonly int Amount;

        public DealDamageToUnitEffectCore(int amount) {
            Amount = amount;
        }

    }
}
