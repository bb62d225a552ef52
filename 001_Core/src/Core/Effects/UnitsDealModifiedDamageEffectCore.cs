/*
 * Effect holding one IsPlayerOwned flag, fixed at construction.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class UnitsDealModifiedDamageEffectCore : IEffectCore {

        public readonly bool IsPlayerOwned;

        public UnitsDealModifiedDamageEffectCore(bool isPlayerOwned) {
            IsPlayerOwned = isPlayerOwned;
        }

    }
}
