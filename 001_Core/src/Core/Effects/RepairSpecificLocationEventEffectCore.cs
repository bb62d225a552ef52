/*
 * Effect aimed at one card, storing its ID and an amount. The ID is exposed through the get-only
 * ISpecificCardEffectCore property.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class RepairSpecificLocationEventEffectCore : ISpecificCardEffectCore {

        public int SpecificCardID { get; }
        public readonly int Amount;

        public RepairSpecificLocationEventEffectCore(int specificCardID, int amount) {
            SpecificCardID = specificCardID;
            Amount = amount;
        }

    }
}
