/*
 * Effect holding a turn count and a list of further effects. The list is typed as IEffectCore and
 * can include other instances of this class, so effects can nest to any depth.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Core.Effects {
    public class InNTurnsEffectCore : IEffectCore {

        public readonly int NumTurns;
        public readonly ImmutableArray<IEffectCore> OnTriggerEffects;

        public InNTurnsEffectCore(int numTurns, ImmutableArray<IEffectCore> onTriggerEffects) {
            NumTurns = numTurns;
            OnTriggerEffects = onTriggerEffects;
        }

    }
}
