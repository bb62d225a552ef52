/*
 * Holds an escalating-chance effect: IncrementIndex picks a trigger probability from a fixed
 * table, and the effect carries the on-play effects it triggers. WithIncrementedProbability
 * returns a copy one step up the table, capped at its last entry. Enrichment returns a copy with
 * new history text. Neither kind of copy changes Value or the trigger effects. This type does no
 * rolling itself; it supplies the description, player explanations and an effect core that carries
 * the index.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;

namespace Telmetra.Thronedream.Model.Cards.Effects
{
    class IncrementingProbabilityEffect : EffectBase, IEffectThatNeedsAdditionalEnrichment
    {
        public int IncrementIndex { get; }
        public ImmutableArray<IOnPlayEffect> OnTriggerEffects { get; }
        public string HistoryText { get; }

        /// <summary>
        /// IncrementIndex must be between 0 and 4. The constructor does not check it, so an index
        /// outside that range throws when this property is read.
        /// </summary>
        public double Probability => ProbabilityByIncrementIndex[IncrementIndex];

        private static readonly double[] ProbabilityByIncrementIndex = new double[] { 0.1, 0.25, 0.5, 0.75, 1.0 };

        public IncrementingProbabilityEffect(double value, string historyText, int incrementIndex, ImmutableArray<IOnPlayEffect> onTriggerEffects) : base(value)
        {
            IncrementIndex = incrementIndex;
            OnTriggerEffects = onTriggerEffects;
            HistoryText = historyText;
        }

        override public string GetDescription(EffectContext context)
        {
            // For example, IncrementIndex 2 gives 0.5, which is shown as "Escalating 50% Chance:"
            // followed by the trigger segments.
            var prob = Probability * 100;
            return $"Escalating {prob}% Chance:" + string.Join("", OnTriggerEffects.Select(e => "<se>" + e.GetDescription(context))) + "</se>";
        }

        static readonly List<string> _PlayerExplanations = new List<string>()
        {
            "<title>Escalating X% Chance</title> - This effect that has an X% chance of triggering at the start of the turn. The chance increases each turn: 10% -> 25% -> 50% -> 75% -> 100%."
        };

        override public IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
        {
            var results = OnTriggerEffects
                .Select(e => e.GetPlayerExplanation(context))
                .Where(e => e is object)
                .SelectMany(e => e)
                .ToList();
            // The general rule text is appended after the triggers' own explanations. AddRange
            // copies it into the new list, so the shared static list itself is not changed.
            results.AddRange(_PlayerExplanations);
            return results;
        }

        override public IEffectCore ToEffectCore(EffectContext context)
        {
            return new IncrementingProbabilityEffectCore(IncrementIndex, OnTriggerEffects.Select(e => e.ToEffectCore(context)).ToImmutableArray());
        }

        public IEffectThatNeedsAdditionalEnrichment WithAdditionalEnrichment(string artifactContent)
        {
            return new IncrementingProbabilityEffect(Value, artifactContent, IncrementIndex, OnTriggerEffects);
        }

        public IncrementingProbabilityEffect WithIncrementedProbability()
        {
            // Math.Min caps the index at 4. An effect already at 100% stays at 100% when
            // incremented.
            return new IncrementingProbabilityEffect(Value, HistoryText, Math.Min(IncrementIndex + 1, ProbabilityByIncrementIndex.Length - 1), OnTriggerEffects);
        }
    }
}
