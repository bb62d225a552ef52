/*
 * Tracks the player's resource pool on a GameState and computes per-turn generation. Both
 * CalculateResourceGeneration overloads ask the effect service for every resource-generating
 * effect on cards in play and ask each effect for its amount. They keep a contribution only when
 * the card is player-owned or the amount is a net loss. GenerateResources runs the full
 * calculation, adds the total to the pool and appends a state change listing each contributing
 * effect. Methods that change the game return the state produced by WithResources or
 * AddStateChange.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Resources.Effects;
using Telmetra.Thronedream.Model.Zones;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Resources
{
    internal class ResourceService : IResourceService
    {
        private readonly IServiceProvider ServiceProvider;
        private readonly IEffectService EffectService;

        public ResourceService(IServiceProvider serviceProvider, IEffectService effectService)
        {
            this.ServiceProvider = serviceProvider;
            this.EffectService = effectService;
        }

        public GameState AddResource(GameState game, ResourceAmount amount) => game.WithResources(game.Resources + amount);

        public bool CanPayCost(GameState game, ResourceAmount cost)
        {
            ResourceAmount resources = game.Resources;
            // Each resource is compared on its own, so a surplus of one cannot cover a shortfall
            // in another. Example: 5 gold and 0 supplies cannot pay a cost of 1 gold and 1 supply.
            return resources.Gold >= cost.Gold && resources.Supplies >= cost.Supplies && resources.Influence >= cost.Influence;
        }

        /// <summary>
        /// Subtracts without checking affordability; CanPayCost is not called here.
        /// </summary>
        public GameState PayCost(GameState game, ResourceAmount cost) => game.WithResources(game.Resources - cost);

        public (ResourceAmount Resources, ImmutableArray<ResourceEffectTriggerResult> TriggeredEffects) CalculateResourceGeneration(GameState state)
        {
            ResourceAmount overallResources = ResourceAmount.Free;
            List<ResourceEffectTriggerResult> triggeredEffects = new List<ResourceEffectTriggerResult>();

            ImmutableArray<(Card card, IResourceGeneratingEffect effect)> cardEffects = this.EffectService.GetCardEffectsInPlay<IResourceGeneratingEffect>(state, false);
            foreach ((Card card, IResourceGeneratingEffect resourceGeneratingEffect) in cardEffects)
            {
                (ResourceAmount amount, string effectText) = resourceGeneratingEffect.CalculateResourceGeneration(state, card, this.ServiceProvider);
                // Effects whose converted total is zero are dropped, so they never appear in the
                // triggered list.
                if (amount.ConvertedTotal != 0)
                {
                    // Cards not owned by the player count only when their amount is a net loss, so
                    // they can drain the pool but never add to it. Example: an enemy card yielding
                    // -2 gold is kept, while one yielding +2 gold is ignored.
                    if (card.IsOwnedByPlayer || amount.ConvertedTotal < 0)
                    {
                        overallResources += amount;
                        triggeredEffects.Add(new ResourceEffectTriggerResult(amount, card, effectText));
                    }
                }
            }

            return (overallResources, triggeredEffects.ToImmutableArray());
        }

        public GameState GenerateResources(GameState state)
        {
            (ResourceAmount resourcesGenerated, ImmutableArray<ResourceEffectTriggerResult> triggeredEffects) = this.CalculateResourceGeneration(state);

            // The pool is updated first so that the state change below snapshots the totals after
            // generation.
            state = state.WithResources(state.Resources + resourcesGenerated);

            // The state change pairs that snapshot with the list of contributing effects, and the
            // snapshot is appended to the returned state.
            ResourcesGeneratedStateChange stateChange = new ResourcesGeneratedStateChange(state, triggeredEffects);
            state = state.AddStateChange(stateChange);

            return state;
        }

        /// <summary>
        /// Single-resource variant: it uses the same sources and ownership rule, but cuts each
        /// contribution down to its amount of the requested resource.
        /// </summary>
        public (ResourceAmount Resources, ImmutableArray<ResourceEffectTriggerResult> TriggeredEffects) CalculateResourceGeneration(GameState state, Resource resource)
        {
            ResourceAmount overallResources = ResourceAmount.Free;
            List<ResourceEffectTriggerResult> triggeredEffects = new List<ResourceEffectTriggerResult>();

            ImmutableArray<(Card card, IResourceGeneratingEffect effect)> cardEffects = this.EffectService.GetCardEffectsInPlay<IResourceGeneratingEffect>(state, false);
            foreach ((Card card, IResourceGeneratingEffect resourceGeneratingEffect) in cardEffects)
            {
                (ResourceAmount amount, string effectText) = resourceGeneratingEffect.CalculateResourceGeneration(state, card, this.ServiceProvider);
                // Effects with none of the requested resource are skipped even if they produce
                // others. Example: an effect giving 2 gold and 1 influence contributes 1 influence
                // when influence is asked for.
                int amountOfResource = amount.GetAmount(resource);
                if (amountOfResource != 0)
                {
                    // The ownership test still uses the effect's whole converted total, not just
                    // the selected resource.
                    if (card.IsOwnedByPlayer || amount.ConvertedTotal < 0)
                    {
                        ResourceAmount amountInResource = new ResourceAmount(resource, amountOfResource);

                        overallResources += amountInResource;
                        triggeredEffects.Add(new ResourceEffectTriggerResult(amountInResource, card, effectText));
                    }
                }
            }

            return (overallResources, triggeredEffects.ToImmutableArray());
        }

        /// <summary>
        /// For each resource type, counts how many resource-generating effects on the given cards
        /// declare a positive potential of it; the amounts themselves only matter as being above
        /// zero. Example: one effect with potential 3 gold and 1 supply, plus another with 2 gold,
        /// gives 2 gold, 1 supply and 0 influence. The cards are taken as given, with no in-play
        /// check.
        /// </summary>
        public ResourceAmount CountNumResourceGeneratingEffectsForEachResourceType(IReadOnlyList<Card> cards)
        {
            ResourceAmount overall = ResourceAmount.Free;

            for (int i = 0; i < cards.Count; i++)
            {
                Card card = cards[i];

                for (int j = 0; j < card.Effects.Length; j++)
                {
                    if (card.Effects[j] is IResourceGeneratingEffect resourceGeneratingEffect)
                    {
                        ResourceAmount amount = resourceGeneratingEffect.PotentialResourceGenerationAmount;
                        if (amount.Gold > 0)
                        {
                            overall += new ResourceAmount(Resource.Gold, 1);
                        }
                        if (amount.Supplies > 0)
                        {
                            overall += new ResourceAmount(Resource.Supplies, 1);
                        }
                        if (amount.Influence > 0)
                        {
                            overall += new ResourceAmount(Resource.Influence, 1);
                        }
                    }
                }
            }

            return overall;
        }
    }
}
