/*
 * Effect with no fields; its type is its entire content.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class OnPlayRemoveFromPlayEffectCore : IEffectCore {
    }
}
