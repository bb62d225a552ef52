/*
 * Effect with no fields; its type alone identifies it.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class DiscardRandomCardEffectCore : IEffectCore {
    }
}
