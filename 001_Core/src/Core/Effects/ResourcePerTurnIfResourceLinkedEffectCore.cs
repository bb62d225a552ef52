/*
 * Effect holding two Resource values and an amount, with DependentResource stored apart from
 * Resource. The constructor takes them in the order dependent, amount, resource, so swapping the
 * two Resource arguments still compiles.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class ResourcePerTurnIfResourceLinkedEffectCore : IEffectCore {

        public readonly Resource DependentResource;
        public readonly int Amount;
        public readonly Resource Resource;

        public ResourcePerTurnIfResourceLinkedEffectCore(Resource dependentResource, int amount, Resource resource) {
            DependentResource = dependentResource;
            Amount = amount;
            Resource = resource;
        }

    }
}
