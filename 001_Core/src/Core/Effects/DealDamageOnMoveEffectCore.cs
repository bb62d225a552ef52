/*
 * Effect holding one integer Amount, set once by the constructor.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class DealDamageOnMoveEffectCore : IEffectCore {

        public readonly int Amount;

        public DealDamageOnMoveEffectCore(int amount) {
            Amount = amount;
        }

    }
}
