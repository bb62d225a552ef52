/*
 * Effect pairing an integer amount with a Resource, both readonly and set once.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class ResourceEffectCore : IEffectCore {

        public readonly int Amount;
        public readonly Resource Resource;

        public ResourceEffectCore(int amount, Resource resource) {
            Amount = amount;
            Resource = resource;
        }

    }
}
