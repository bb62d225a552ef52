/*
 * Effect without fields; only its type distinguishes it.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class ColocatedCharactersGetLoyaltyIncrementFirstTimeEffectCore : IEffectCore {
    }
}
