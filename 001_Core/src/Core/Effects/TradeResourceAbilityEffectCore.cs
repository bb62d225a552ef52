/*
 * Effect holding a cost resource and an output resource. Both have the same type, so the
 * constructor cannot catch them being passed in the wrong order.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class TradeResourceAbilityEffectCore : IEffectCore {

        public readonly Resource CostResource;
        public readonly Resource OutputResource;

        public TradeResourceAbilityEffectCore(Resource costResource, Resource outputResource) {
            CostResource = costResource;
            OutputResource = outputResource;
        }

    }
}
