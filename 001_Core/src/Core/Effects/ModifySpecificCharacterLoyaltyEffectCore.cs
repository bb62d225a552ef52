/*
 * Effect aimed at one card, carrying an amount and an EffectTypeEnum. The card ID is exposed
 * through the ISpecificCardEffectCore property.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class ModifySpecificCharacterLoyaltyEffectCore : ISpecificCardEffectCore {

        /// <summary>
        /// Default is listed first, so it has value 0 and is what an unset field of this enum
        /// holds.
        /// </summary>
        public enum EffectTypeEnum {
            Default,
            EventEffect,
            StoryCharacter,
            NonCharacterCard
        }

        public int SpecificCardID { get; }
        public readonly int Amount;
        public readonly EffectTypeEnum EffectType;

        public ModifySpecificCharacterLoyaltyEffectCore(int specificCardID, int amount, EffectTypeEnum effectType) {
            SpecificCardID = specificCardID;
            Amount = amount;
            EffectType = effectType;
        }

    }
}
