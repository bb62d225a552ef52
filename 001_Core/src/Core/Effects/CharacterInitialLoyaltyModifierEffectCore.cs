/*
 * Effect holding a single integer amount, set once by the constructor.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class CharacterInitialLoyaltyModifierEffectCore : IEffectCore {

        public readonly int Amount;

        public CharacterInitialLoyaltyModifierEffectCore(int amount) {
            Amount = amount;
        }

    }
}
