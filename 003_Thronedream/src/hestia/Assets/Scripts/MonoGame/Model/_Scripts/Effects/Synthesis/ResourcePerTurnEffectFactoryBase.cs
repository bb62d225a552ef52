/*
 * Base for factories that give resource-per-turn effects selection weights. Subclasses supply the
 * candidates through CreateEffects. CreateWeightedEffects then weights them, either evenly or in
 * favour of resource types that have been generated least across all drafts.
 * GetMaxAmountGivenOtherResourceGenEffects lets subclasses cap new generation, so a location's
 * total stays within a configurable maximum. Both console variable objects are fetched at
 * construction, and their Value is read on each call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Resources.Effects;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Effects.Synthesis
{
    internal abstract class ResourcePerTurnEffectFactoryBase : IWeightedEffectFactory
    {
        protected readonly IGameParameters GameParameters;

        private readonly UsingRandomSmoothingConsoleVar UsingRandomSmoothing;
        private readonly MaximumGeneratedPerLocationConsoleVar MaximumGeneratedPerLocation;

        /// <summary>
        /// Every Resource enum value, built once; it is used to find the highest per-resource
        /// count.
        /// </summary>
        private static readonly ImmutableArray<Resource> AllResources = Enum.GetValues(typeof(Resource)).Cast<Resource>().ToImmutableArray();

        [ConsoleVar("Resources_UsingResourceTypeGenerationSmoothing", 1, "If 1, applies a smoothing algorithm so that resource generating effects are more balanced between the three resource types. 0 keeps the system completely random.")]
        private class UsingRandomSmoothingConsoleVar : ConsoleVariableInt { }

        [ConsoleVar("Resources_MaximumGeneratedPerLocation", 2, "The maximum amount of resources that can be generated per location card. If 0, there is no limit.")]
        internal class MaximumGeneratedPerLocationConsoleVar : ConsoleVariableInt { }

        public ResourcePerTurnEffectFactoryBase(
            IGameParameters gameParameters,
            IConsoleVariables consoleVariables)
        {
            this.GameParameters = gameParameters;

            this.UsingRandomSmoothing = consoleVariables.GetVar<UsingRandomSmoothingConsoleVar>();
            this.MaximumGeneratedPerLocation = consoleVariables.GetVar<MaximumGeneratedPerLocationConsoleVar>();
        }

        protected abstract List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext);

        public List<Weighted<IEffect>> CreateWeightedEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            var effects = CreateEffects(minValue, maxValue, effectContext);
            if (UsingRandomSmoothing.Value == 0)
            {
                // With smoothing off, every candidate gets weight 1.
                return effects.Select(e => new Weighted<IEffect>(e, 1)).ToList();
            }

            // Favour the resource types generated least often so far
            var counts = effectContext.State.NumResourceGeneratingEffectsInAllDrafts;
            // Weight is 1 + maxCount - count of the effect's dominant resource. For example,
            // counts 5, 2 and 0 give weights 1, 4 and 6. Effects that generate no resources stay
            // at 1.
            var maxCount = AllResources.Max(r => counts.GetAmount(r));
            return effects.Select(e => new Weighted<IEffect>(e,
                e is IResourceGeneratingEffect rge ? 1 + maxCount - counts.GetAmount(rge.PotentialResourceGenerationAmount.DominantResource) : 1)).ToList();
        }

        protected int GetMaxAmountGivenOtherResourceGenEffects(EffectSynthesisContext context)
        {
            // Only location cards are capped; any other or missing base card is unlimited.
            if (context.BaseCard == null || context.BaseCard.CardType != CardType.Location)
            {
                return int.MaxValue;
            }

            // Calculate resource effect ONLY on card so we retain value
            var sum = 0;
            // Adds up the ConvertedTotal of resource-generating effects already chosen for the
            // same card.
            for (var i = 0; i < context.PeerEffects.Count; i++)
            {
                var otherEffectOnCard = context.PeerEffects[i];
                if (otherEffectOnCard is IResourceGeneratingEffect rge)
                {
                    sum += rge.PotentialResourceGenerationAmount.ConvertedTotal;
                }
            }
            
            if (MaximumGeneratedPerLocation.Value <= 0)
            {
                return int.MaxValue;
            }

            // The remaining allowance, never below zero. For example, with a limit of 2, peers
            // totalling 1 leave 1, and peers totalling 3 leave 0.
            return Math.Max(0, MaximumGeneratedPerLocation.Value - sum);
        }
    }
}
