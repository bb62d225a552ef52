/*
 * Effect pairing an integer amount with a Resource, both readonly and assigned only by the
 * constructor.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class ResourceOnRemovedEffectCore : IEffectCore {

        public readonly int Amount;
        public readonly Resource Resource;

        public ResourceOnRemovedEffectCore(int amount, Resource resource) {
            Amount = amount;
            Resource = resource;
        }

    }
}
