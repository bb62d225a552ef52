/*
 * Effect aimed at one card, storing its ID and an amount. The ID is exposed through the get-only
 * ISpecificCardEffectCore property.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class HealSpecificUnitEventEffectCore : ISpecificCardEffectCore {

        public int SpecificCardID { get; }
        public readonly int Amount;

        public HealSpecificUnitEventEffectCore(int specificCardID, int amount) {
            SpecificCardID = specificCardID;
            Amount = amount;
        }

    }
}
