/*
 * Effect aimed at one card, storing its ID and an amount. The ID comes through the get-only
 * ISpecificCardEffectCore property.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class DamageSpecificUnitEffectCore : ISpecificCardEffectCore {

        public int SpecificCardID { get; }
        public readonly int Amount;

        public DamageSpecificUnitEffectCore(int specificCardID, int amount) {
            SpecificCardID = specificCardID;
            Amount = amount;
        }

    }
}
