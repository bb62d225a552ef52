using System.Collections.Immutable;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Effects.Synthesis;

/// <summary>
/// Results come back with an advanced ImmutableRandom. Callers must pass that one into the next
/// draw, since reusing the old instance repeats the same sequence.
/// </summary>
internal interface IEffectSynthesisService
{
    /// <summary>Returns the default effect value range rule used to determine the possible value range of the next effect.</summary>
    IEffectValueRangeRule StandardValueRangeRule { get; }

    /// <summary>Generate one or more effects for a card.</summary>
    (ImmutableArray<IEffect> Effects, ImmutableRandom Random) SynthesizeEffects(
        ImmutableRandom random,
        EffectSynthesisContext effectContext,
        int numEffects,
        double minValue,
        double maxValue,
        double accruedValue = 0,
        IEffectValueRangeRule? valueRangeRule = null,
        SynthesizeAdditionalEffects? generateAdditionalEffects = null);

    /// <summary>Called by the synthesis service as it proceeds to synthesize, allowing certain effects to be force synthesized and influence the currently unsynthesized effect set.</summary>
    public delegate (bool Synthesized, ImmutableArray<IEffect> Effects, ImmutableRandom Random) SynthesizeAdditionalEffects(ImmutableRandom random, double accruedValue, EffectSynthesisContext effectContext);
}
