/*
 * ResourceOnRemovedEffect adds a fixed amount of one resource to the game state when its card is
 * removed from play. ResourceOnRemovedEffectFactory builds candidates for each resource that no
 * peer removal effect already uses. It lists every positive integer amount whose converted value
 * range fits between minValue and maxValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Text;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;

namespace Telmetra.Thronedream.Model.Resources.Effects
{
    // When this card is removed from play, the player gains X (gold/supplies/influence)
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    internal class ResourceOnRemovedEffect : EffectBase, IOnRemovedEffect
    {
        public Resource Resource { get; }

        public int Amount { get; }

        [JsonConstructor]
        public ResourceOnRemovedEffect(Resource resource, int amount, double value) :
            base(value)
        {
            Resource = resource;
            Amount = amount;
        }

        public override bool IsSimilarTo(IEffect other)
        {
            // Only the resource is compared, so removal effects of different amounts on the same
            // resource count as similar.
            return other is ResourceOnRemovedEffect rEffect && rEffect.Resource == Resource;
        }

        public override string GetDescription(EffectContext context)
        {
            // Prints a signed amount, for example "+2" for 2.
            return $"When this card is removed from play, {TextEmbed.Resource(Resource)} {Amount:+#;-#;0}";
        }

        public override IEffectCore ToEffectCore(EffectContext context)
        {
            return new ResourceOnRemovedEffectCore(Amount, Resource);
        }

        public (GameState state, Card card) OnRemoved(GameState state, Card card, IServiceProvider serviceProvider)
        {
            // Only the resources change; the card is returned as given.
            state = state.WithResources(state.Resources.AddStayingNonNegative(new ResourceAmount(Resource, Amount)));
            return (state, card);
        }
    }

    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    internal class ResourceOnRemovedEffectFactory : IEffectFactory
    {
        private readonly IResourceValuator ResourceValuator;

        public ResourceOnRemovedEffectFactory(IResourceValuator resourceValuator)
        {
            this.ResourceValuator = resourceValuator;
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue,
            EffectSynthesisContext effectContext)
        {
            var result = new List<IEffect>();
            foreach (var resource in Enum.GetValues(typeof(Resource)).Cast<Resource>())
            {
                // Don't repeat same resource
                if (!effectContext.PeerEffects.Any(e => e is ResourceOnRemovedEffect onRemoveEffect && onRemoveEffect.Resource == resource))
                {
                    // The value bounds are converted to amounts, rounded inward and clamped to at
                    // least 1. For example, 1.4 and 3.7 give amounts 2 and 3, and a maximum that
                    // converts below 1 gives no candidates. Each candidate's value comes from
                    // Value(resource, i) rather than from a unit value times the amount.
                    int minAmount = (int)Math.Ceiling(ResourceValuator.ConvertToAmount(resource, minValue));
                    minAmount = Math.Max(1, minAmount);
                    int maxAmount = (int)Math.Floor(ResourceValuator.ConvertToAmount(resource, maxValue));
                    for (int i = minAmount; i <= maxAmount; i++)
                    {
                        if (i == 0) continue;
                        result.Add(new ResourceOnRemovedEffect(resource, i, ResourceValuator.Value(resource, i)));
                    }
                }
            }

            return result;
        }
    }
}
