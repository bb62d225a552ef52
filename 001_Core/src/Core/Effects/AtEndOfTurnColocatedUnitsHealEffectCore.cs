/*
 * Effect carrying one flag, UseAdditionalLanguage, fixed at construction; the class holds no other
 * state or logic.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public class AtEndOfTurnColocatedUnitsHealEffectCore : IEffectCore {

        public readonly bool UseAdditionalLanguage;

        public AtEndOfTurnColocatedUnitsHealEffectCore(bool useAdditionalLanguage) {
            UseAdditionalLanguage = useAdditionalLanguage;
        }

    }
}
