/*
 * Effect with no data; the type itself is the whole payload.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class CharacterMovementModifierBasicEffectCore : IEffectCore {
    }
}
