/*
 * Effect pairing an integer amount with a Resource, both readonly and set once by the constructor.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class ResourcePerTurnIfUnitEffectCore : IEffectCore {

        public readonly int Amount;
        public readonly Resource Resource;

        public ResourcePerTurnIfUnitEffectCore(int amount, Resource resource) {
            Amount = amount;
            Resource = resource;
        }

    }
}
