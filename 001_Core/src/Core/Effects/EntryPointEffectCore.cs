/*
 * Effect holding one IsThrone flag, fixed at construction.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class EntryPointEffectCore : IEffectCore {

        public readonly bool IsThrone;

        public EntryPointEffectCore(bool isThrone) {
            IsThrone = isThrone;
        }

    }
}
