/*
 * Effect with no data; only its type identifies it.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class UnitMovementModifierEffectCore : IEffectCore {
    }
}
