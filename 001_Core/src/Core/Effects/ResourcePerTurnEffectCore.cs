/*
 * Effect pairing an integer amount with a Resource, both readonly after construction.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class ResourcePerTurnEffectCore : IEffectCore {

        public readonly int Amount;
        public readonly Resource Resource;

        public ResourcePerTurnEffectCore(int amount, Resource resource) {
            Amount = amount;
            Resource = resource;
        }

    }
}
