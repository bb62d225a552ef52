/*
 * Builds a set of effects for a card by randomized backtracking search. SynthesizeEffects fills in
 * the standard value range rule and hands off to a recursive helper. At each step the helper asks
 * the rule for the value range of the next effect, draws a factory by weight and draws one of that
 * factory's effects. It then either finishes, with the last effect optionally extended by a
 * caller-supplied callback, or recurses for the rest with the effect added to the peer list. A
 * candidate is kept only if the total value, including what was accrued before the call, lands
 * within [minValue, maxValue]. Otherwise the next effect is tried, and then the next factory. The
 * ImmutableRandom is threaded through every draw and returned with the result.
 */
using Telmetra.Thronedream.Model.Cards.Generation;
using Telmetra.Thronedream.Utility;
using Telmetra.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Telmetra.Thronedream.Model.Effects.Synthesis
{
    class EffectSynthesisService : IEffectSynthesisService
    {
        private readonly IEffectFactoryTable EffectFactoryTable;
        private readonly IProbabilityService ProbabilityService;
        public IEffectValueRangeRule StandardValueRangeRule { get; }
        
        public EffectSynthesisService( IEffectFactoryTable effectFactoryTable, IProbabilityService probabilityService, IProgressionService progressionService )
        {
            this.EffectFactoryTable = effectFactoryTable;
            this.ProbabilityService = probabilityService;
            // Built once per service; callers that pass no rule get this one.
            this.StandardValueRangeRule = new StandardEffectValueRangeRule(progressionService);
        }

        public (ImmutableArray<IEffect>, ImmutableRandom) SynthesizeEffects( ImmutableRandom random, EffectSynthesisContext effectContext,
            int numEffects, double minValue, double maxValue, double accruedValue = 0, IEffectValueRangeRule valueRangeRule = null,
            IEffectSynthesisService.SynthesizeAdditionalEffects generateAdditionalEffects = null )
        {
            if ( valueRangeRule == null )
                valueRangeRule = this.StandardValueRangeRule;

            // The success flag is dropped, so a search that finds nothing shows up only as an
            // empty array.
            var (success, effects, _random) = this.SynthesizeEffectsIdentifyingSuccess(random, effectContext, numEffects, minValue, maxValue, accruedValue, valueRangeRule, generateAdditionalEffects);
            return (effects, _random);
        }

        private (bool, ImmutableArray<IEffect>, ImmutableRandom) SynthesizeEffectsIdentifyingSuccess( ImmutableRandom random, EffectSynthesisContext effectContext,
            int numEffects, double minValue, double maxValue, double accruedValue, IEffectValueRangeRule valueRangeRule,
            IEffectSynthesisService.SynthesizeAdditionalEffects generateAdditionalEffects )
        {
            // The rule narrows the next effect's value range using the card's total range, how
            // many effects remain and the value already accrued.
            var (minEffectValue, maxEffectValue) = valueRangeRule.CalculateValueRangeOfNextEffect(new EffectValueParameters(numEffects, minValue, maxValue, accruedValue, generateAdditionalEffects != null,
                effectContext.State.IsInMidGame));

            // An empty or single-point range, where min equals max, skips the search and falls
            // through to the result at the end.
            if ( minEffectValue < maxEffectValue )
            {
                var weightedFactories = this.EffectFactoryTable.GetWeightedEffectFactories(effectContext.Location);
                var availableEffectFactories = weightedFactories.Select(w => w.Element).ToList();
                var weights = weightedFactories.Select(w => w.Weight).ToList();

                while ( availableEffectFactories.Count > 0 )
                {
                    // The ref argument receives the advanced generator, so each draw moves the
                    // random state forward; every draw below follows the same pattern.
                    int index = this.ProbabilityService.WeightedOutcomeDefaultFirst(weights, random.NextDouble(ref random));
                    var effectFactory = availableEffectFactories[index];

                    List<IEffect> availableEffects;
                    List<double> effectWeights = null;
                    // Weighted factories supply a weight for each effect; effects from other
                    // factories get a uniform pick.
                    if ( effectFactory is IWeightedEffectFactory weightedFactory )
                    {
                        var weightedEffects = weightedFactory.CreateWeightedEffects(minEffectValue, maxEffectValue, effectContext);
                        availableEffects = weightedEffects.Select(w => w.Element).ToList();
                        effectWeights = weightedEffects.Select(w => w.Weight).ToList();
                    }
                    else
                    {
                        availableEffects = effectFactory.CreateEffects(minEffectValue, maxEffectValue, effectContext);
                    }

                    while ( availableEffects.Count > 0 )
                    {
                        int effectIndex;
                        if ( effectWeights == null )
                            effectIndex = random.Next(availableEffects.Count, ref random);
                        else
                            effectIndex = this.ProbabilityService.WeightedOutcomeDefaultFirst(effectWeights, random.NextDouble(ref random));

                        var effect = availableEffects[effectIndex];
                        // This branch handles the last counted effect. A basic card property
                        // modifier never ends the search here, because it does not use up an
                        // effect slot.
                        if ( numEffects == 1 && !(effect is IBasicCardPropertyModifierEffect) )
                        {
                            if ( generateAdditionalEffects == null )
                            {
                                // Without a callback the set is complete: with minValue 2,
                                // maxValue 4 and 1 accrued, an effect worth 2.5 totals 3.5 and is
                                // accepted.
                                double value = effect.Value + accruedValue;
                                if ( value >= minValue && value <= maxValue )
                                {
                                    return (true, ImmutableArray<IEffect>.Empty.Add(effect), random);
                                }
                            }
                            else
                            {
                                // The callback gets the running total and a context that includes
                                // this effect. It must report success for the combination to be
                                // considered.
                                var (success, additionalEffects, _random) = generateAdditionalEffects(random, accruedValue + effect.Value, effectContext.WithPeerEffects(effectContext.PeerEffects.Add(effect)));
                                random = _random;
                                if ( success )
                                {
                                    additionalEffects = additionalEffects.Insert(0, effect);

                                    double value = additionalEffects.Sum(e => e.Value) + accruedValue;
                                    if ( value >= minValue && value <= maxValue )
                                    {
                                        return (true, additionalEffects, random);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Recurse for the remaining slots. A basic modifier leaves numEffects
                            // unchanged, so any number of them may come before the counted
                            // effects.
                            var (success, additionalEffects, _random) = this.SynthesizeEffectsIdentifyingSuccess(random, effectContext.WithPeerEffects(effectContext.PeerEffects.Add(effect)),
                                numEffects - (effect is IBasicCardPropertyModifierEffect ? 0 : 1),
                                minValue, maxValue, accruedValue + effect.Value, valueRangeRule, generateAdditionalEffects);
                            random = _random;
                            if ( success )
                            {
                                additionalEffects = additionalEffects.Insert(0, effect);

                                // The sum is rechecked because the recursion may return a
                                // successful but empty result, which leaves this effect alone to
                                // meet the range.
                                double value = additionalEffects.Sum(e => e.Value) + accruedValue;
                                if ( value >= minValue && value <= maxValue )
                                {
                                    return (true, additionalEffects, random);
                                }
                            }
                        }

                        // Rejected: remove the effect, and its weight to keep the two lists
                        // aligned, then draw again from those left.
                        availableEffects.RemoveAt(effectIndex);
                        effectWeights?.RemoveAt(effectIndex);
                    }

                    // The factory is exhausted; removing its weight too keeps the weighted draw
                    // over the remaining factories aligned.
                    availableEffectFactories.RemoveAt(index);
                    weights.RemoveAt(index);
                }
            }

            // Nothing fit. Without a callback this still reports success with no effects, which
            // lets a caller accept its own effect if the total already fits. With a callback it
            // reports failure.
            return (generateAdditionalEffects == null, ImmutableArray<IEffect>.Empty, random);
        }
    }
}
