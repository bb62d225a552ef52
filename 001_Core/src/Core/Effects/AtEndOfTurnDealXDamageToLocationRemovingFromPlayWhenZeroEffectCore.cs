/*
 * Effect with no fields, so only its type tells it apart.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class AtEndOfTurnDealXDamageToLocationRemovingFromPlayWhenZeroEffectCore : IEffectCore {
    }
}
