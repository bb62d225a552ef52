/*
 * Effect holding an integer IncrementIndex and a list of nested IEffectCore values, both readonly
 * and set once. Because the list is typed as IEffectCore, any effect can appear in it, including
 * composite ones.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Core.Effects {
    public class IncrementingProbabilityEffectCore : IEffectCore {

        public readonly int IncrementIndex;
        public readonly ImmutableArray<IEffectCore> OnTriggerEffects;

        public IncrementingProbabilityEffectCore(int incrementIndex, ImmutableArray<IEffectCore> onTriggerEffects) {
            IncrementIndex = incrementIndex;
            OnTriggerEffects = onTriggerEffects;
        }

    }
}
