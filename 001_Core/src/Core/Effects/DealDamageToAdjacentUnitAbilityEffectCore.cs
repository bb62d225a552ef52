/*
 * Effect with no fields; its type is its only content.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class DealDamageToAdjacentUnitAbilityEffectCore : IEffectCore {
    }
}
