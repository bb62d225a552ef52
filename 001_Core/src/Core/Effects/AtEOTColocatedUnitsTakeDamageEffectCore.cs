/*
 * Effect with no fields; its type alone identifies the effect.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class AtEOTColocatedUnitsTakeDamageEffectCore : IEffectCore {
    }
}
