/*
 * Effect holding one integer Amount, readonly once constructed.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class RepairLocationEffectCore : IEffectCore {

        public readonly int Amount;

        public RepairLocationEffectCore(int amount) {
            Amount = amount;
        }

    }
}
