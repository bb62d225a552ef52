/*
 * Effect aimed at one card that stores the card ID, an amount and a resource. It exposes the ID
 * through the get-only property that ISpecificCardEffectCore requires.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class ChangeSpecificCardCostEffectCore : ISpecificCardEffectCore {

        public int SpecificCardID { get; }
        public readonly int Amount;
        public readonly Resource Resource;

        public ChangeSpecificCardCostEffectCore(int specificCardID, int amount, Resource resource) {
            SpecificCardID = specificCardID;
            Amount = amount;
            Resource = resource;
        }

    }
}
