/*
 * Effect with no fields; its type alone carries the meaning.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class UnitDealsBonusDamagePerOpponentEffectCore : IEffectCore {
    }
}
