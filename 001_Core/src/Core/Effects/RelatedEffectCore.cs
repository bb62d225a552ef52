/*
 * Effect holding a single card ID, readonly and set by the constructor.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class RelatedEffectCore : IEffectCore {

        public readonly int SpecificCardID;

        public RelatedEffectCore(int specificCardID) {
            SpecificCardID = specificCardID;
        }

    }
}
