/*
 * Effect holding one integer Amount, readonly and set once by the constructor.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class HealAllFriendlyUnitsInTargetLocationEffectCore : IEffectCore {

        public readonly int Amount;

        public HealAllFriendlyUnitsInTargetLocationEffectCore(int amount) {
            Amount = amount;
        }

    }
}
