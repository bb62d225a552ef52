/*
 * Effect with no fields; its type is its whole payload.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class UnitInitiallyImmobileEffectCore : IEffectCore {
    }
}
