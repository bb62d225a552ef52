/*
 * Effect holding one integer Amount, readonly after construction.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class OnPlayModifyLoyaltyOfColocatedCharactersEffectCore : IEffectCore {

        public readonly int Amount;

        public OnPlayModifyLoyaltyOfColocatedCharactersEffectCore(int amount) {
            Amount = amount;
        }

    }
}
