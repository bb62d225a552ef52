/*
 * Effect with no fields; only its type distinguishes it.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class UnitImmobileUntilAttackedEffectCore : IEffectCore {
    }
}
