/*
 * Defines an ability that exerts its card and trades one resource for another, plus a factory that
 * lists trades for synthesis. The factory tries every ordered pair of distinct resources and
 * raises the output amount until the value passes the maximum. Values within range become
 * candidates, with the cost scaled by a trade-in efficiency.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Abilities;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Text;
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Telmetra.Thronedream.Model.Resources.Effects
{
    internal class TradeResourceAbilityEffect : AbilityEffectBase
    {
        public override ResourceAmount Cost { get; }
        public ResourceAmount Output { get; }

        public override bool ExertsCard => true;

        public TradeResourceAbilityEffect(double value, string historyText, ResourceAmount cost, ResourceAmount output) : base(value, historyText)
        {
            Cost = cost;
            Output = output;
        }

        public override string GetDescription(EffectContext context) => $"Gain {TextEmbed.Resource(Output)}";

        public override IEffectCore ToEffectCore(EffectContext context)
        {
            // Only the resource types go to the core effect, not the amounts.
            return new TradeResourceAbilityEffectCore(
                Cost.SingleResource,
                Output.SingleResource);
        }

        public override IEffectThatNeedsAdditionalEnrichment WithAdditionalEnrichment(string artifactContent)
        {
            // Returns a copy with the artifact content as the history text, keeping value, cost
            // and output.
            return new TradeResourceAbilityEffect(Value, artifactContent, Cost, Output);
        }

        /// <summary>
        /// History text is added before the resource service adds Output. This method itself does
        /// not subtract Cost.
        /// </summary>
        public override GameState OnTrigger(GameState state, Card card, IServiceProvider serviceProvider)
        {
            state = AddHistoryText(state, card, serviceProvider);
            var resourceService = serviceProvider.GetRequiredService<IResourceService>();
            return resourceService.AddResource(state, Output);
        }
    }

    internal class TradeResourceAbilityEffectFactory : IEffectFactory
    {
        private readonly IGameParameters GameParameters;
        private readonly ImmutableArray<Resource> ResourceTypes;

        public TradeResourceAbilityEffectFactory(IGameParameters gameParameters)
        {
            GameParameters = gameParameters;
            // Enum values are read once and reused for both loops in CreateEffects.
            ResourceTypes = Enum.GetValues(typeof(Resource)).Cast<Resource>().ToImmutableArray();
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            var results = new List<IEffect>();

            // Only one ability per card
            if (effectContext.PeerEffects.Any(e => e is IAbilityEffect))
            {
                return results;
            }

            foreach (Resource output in ResourceTypes)
            {
                foreach (Resource cost in ResourceTypes)
                {
                    // Pairs with the same resource on both sides are skipped, so every candidate
                    // converts one resource into a different one.
                    if (cost == output)
                    {
                        continue;
                    }

                    // The loop has no condition and ends only at the break, which relies on value
                    // growing with amount.
                    for (int amount = 1; ; ++amount)
                    {
                        // Example: base 2, multiplier 1.5, minValue 4, maxValue 6. Amount 1 gives
                        // 3.5, which is too low. Amount 2 gives 5, which is kept. Amount 3 gives
                        // 6.5, which ends the loop.
                        double value = GameParameters.TradeAbilityEffect_BaseValue + amount * GameParameters.TradeAbilityEffect_OutputValueMultiplier;
                        if (value > maxValue)
                        {
                            break;
                        }
                        if (value >= minValue)
                        {
                            // With an efficiency of 1.5, an output of 2 costs ceil(3.0) = 3.
                            // Rounding up means the cost never falls below amount times
                            // efficiency.
                            int costAmount = (int)Math.Ceiling(amount * GameParameters.TradeAbilityEffect_TradeInEfficiency);
                            // History text stays null until WithAdditionalEnrichment supplies it.
                            results.Add(new TradeResourceAbilityEffect(value, null, new ResourceAmount(cost, costAmount), new ResourceAmount(output, amount)));
                        }
                    }
                }
            }

            return results;
        }
    }
}
