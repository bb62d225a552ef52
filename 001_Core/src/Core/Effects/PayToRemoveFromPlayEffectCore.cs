/*
 * Effect holding one ResourceAmount cost, fixed at construction.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class PayToRemoveFromPlayEffectCore : IEffectCore {

        public readonly ResourceAmount Cost;

        public PayToRemoveFromPlayEffectCore(ResourceAmount cost) {
            Cost = cost;
        }

    }
}
