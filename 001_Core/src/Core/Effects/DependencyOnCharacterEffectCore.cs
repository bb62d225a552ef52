/*
 * Effect holding one card ID, readonly and assigned only in the constructor.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class DependencyOnCharacterEffectCore : IEffectCore {

        public readonly int SpecificCardID;

        public DependencyOnCharacterEffectCore(int specificCardID) {
            SpecificCardID = specificCardID;
        }

    }
}
