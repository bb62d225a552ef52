/*
 * Wrapper effect holding one other IEffectCore, which may itself be a wrapper.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class LoyaltyEffectCore : IEffectCore {

        public readonly IEffectCore ActualEffect;

        public LoyaltyEffectCore(IEffectCore actualEffect) {
            ActualEffect = actualEffect;
        }

    }
}
