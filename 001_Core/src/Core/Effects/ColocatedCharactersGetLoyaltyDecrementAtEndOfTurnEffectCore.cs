/*
 * Effect holding one integer Amount, readonly and assigned only in the constructor.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class ColocatedCharactersGetLoyaltyDecrementAtEndOfTurnEffectCore : IEffectCore {

        public readonly int Amount;

        public ColocatedCharactersGetLoyaltyDecrementAtEndOfTurnEffectCore(int amount) {
            Amount = amount;
        }

    }
}
