/*
 * Effect holding a card ID and an integer amount. Both are readonly and assigned once by the
 * constructor.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class OnPlaySpecificCharacterGetsLoyaltyModifierEffectCore : IEffectCore {

        public readonly int SpecificCardID;
        public readonly int Amount;

        public OnPlaySpecificCharacterGetsLoyaltyModifierEffectCore(int specificCardID, int amount) {
            SpecificCardID = specificCardID;
            Amount = amount;
        }

    }
}
