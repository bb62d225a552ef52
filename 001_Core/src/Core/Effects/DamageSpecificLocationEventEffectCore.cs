/*
 * Effect aimed at one card, storing its ID and an amount. The ID is exposed through the
 * ISpecificCardEffectCore property.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class DamageSpecificLocationEventEffectCore : ISpecificCardEffectCore {

        public int SpecificCardID { get; }
        public readonly int Amount;

        public DamageSpecificLocationEventEffectCore(int specificCardID, int amount) {
            SpecificCardID = specificCardID;
            Amount = amount;
        }

    }
}
