/*
 * Effect holding one Resource value, readonly and set in the constructor.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class MustBePlacedOnResourceEffectCore : IEffectCore {

        public readonly Resource Resource;

        public MustBePlacedOnResourceEffectCore(Resource resource) {
            Resource = resource;
        }

    }
}
