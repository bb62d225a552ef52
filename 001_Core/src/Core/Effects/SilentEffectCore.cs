/*
 * Effect with no fields; only its type identifies it.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class SilentEffectCore : IEffectCore {
    }
}
