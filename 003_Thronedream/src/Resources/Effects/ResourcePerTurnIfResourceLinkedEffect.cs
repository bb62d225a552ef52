/*
 * An effect that grants Amount of Resource each turn while the card's board position is linked to
 * a location that can provide DependentResource. CalculateResourceGeneration walks the linked
 * locations and skips pillaged ones. For each of the rest it asks
 * GetEffectThatGeneratesFromActiveLocation whether the location itself, or a player-owned local
 * condition on it, carries a resource-generating effect with a positive potential amount of
 * DependentResource. The first such location settles the result.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Zones.Board;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Thronedream.Model.Resources.Effects
{
    public class ResourcePerTurnIfResourceLinkedEffect : EffectBase, IResourceGeneratingEffect, IAntiAggressivelyThemedEffect
    {
        [JsonIgnore]
        public ResourceAmount PotentialResourceGenerationAmount => new ResourceAmount(Resource, Amount);

        /// <summary>
        /// Static and shared by every instance; GetPlayerExplanation returns this same list each
        /// time.
        /// </summary>
        private static readonly List<string> _PlayerExplanations = new List<string>
        {
            "<title>Linked Resource Generation</title> - This card will generate some or all of its resources when linked to a location that can provide the specified resource. The linked location must have at least 1<defense>.",
        };

        public Resource DependentResource { get; }
        public Resource Resource { get; }
        public int Amount { get; }


        public ResourcePerTurnIfResourceLinkedEffect(Resource dependentResource, Resource resource, int amount, double value)
            : base(value)
        {
            DependentResource = dependentResource;
            Resource = resource;
            Amount = amount;
        }

        public override string GetDescription(EffectContext context)
        {
            return $"{Text.TextEmbed.Resource(Resource)} {Amount:+#;-#;0}/turn if linked to {Text.TextEmbed.Resource(DependentResource)}";
        }

        public override IReadOnlyList<string>? GetPlayerExplanation(EffectContext context)
        {
            return _PlayerExplanations;
        }

        public override IEffectCore ToEffectCore(EffectContext context)
        {
            // The core takes the dependent resource, then the amount, then the resource, unlike
            // the constructor's order.
            return new ResourcePerTurnIfResourceLinkedEffectCore(DependentResource, Amount, Resource);
        }

        public (ResourceAmount Amount, string? Description) CalculateResourceGeneration(GameState state, Card card, IServiceProvider serviceProvider)
        {
            IBoardService boardService = serviceProvider.GetRequiredService<IBoardService>();
            ILocationPillagedDeterminer locationPillagedDeterminer = serviceProvider.GetRequiredService<ILocationPillagedDeterminer>();

            // Linked positions that hold no location card are dropped before the scan.
            List<Card> linkedLocations = boardService.GetLinkedPositions(state, card.BoardPosition)
                .Select(c => boardService.GetLocationCard(state, c))
                .Where(c => c != null)
                .ToList()!;

            for (int i = 0; i < linkedLocations.Count; i++)
            {
                Card location = linkedLocations[i];

                // A pillaged location cannot satisfy the link, even if it carries a matching
                // effect.
                if (locationPillagedDeterminer.IsLocationPillaged(location))
                {
                    continue;
                }

                IResourceGeneratingEffect? effectThatGenerates = GetEffectThatGeneratesFromActiveLocation(boardService, state, location);
                
                // Only whether an effect was found matters here; the effect itself is not used
                // further.
                if (effectThatGenerates != null)
                {
                    return (new ResourceAmount(Resource, Amount), $"{Amount:+#;-#;0}/turn from being linked to a location that can provide {DependentResource} ({location.Name})");
                }
            }

            // If no linked location qualifies, the effect yields ResourceAmount.Free and no
            // description.
            return (ResourceAmount.Free, null);
        }

        bool IAntiAggressivelyThemedEffect.IsAntiAggressivelyThemed()
        {
            return Resource != Resource.Supplies;
        }

        private IResourceGeneratingEffect? GetEffectThatGeneratesFromActiveLocation(IBoardService boardService, GameState state, Card location)
        {
            // The location's own effects are checked before any resident.
            IResourceGeneratingEffect? effectThatGenerates = GetEffectIfCardGeneratesResource(location);
            if (effectThatGenerates != null)
            {
                return effectThatGenerates;
            }

            foreach (Card resident in boardService.GetResidentCards(state, location.BoardPosition))
            {
                // Only player-owned local conditions residing at the location count; other
                // residents, such as characters, are ignored.
                if (resident.IsOwnedByPlayer && resident.CardType == CardType.LocalCondition)
                {
                    effectThatGenerates = GetEffectIfCardGeneratesResource(resident);

                    if (effectThatGenerates != null)
                    {
                        return effectThatGenerates;
                    }
                }
            }

            return null;
        }

        private IResourceGeneratingEffect? GetEffectIfCardGeneratesResource(Card card)
        {
            List<IResourceGeneratingEffect> effects = card.Effects.OfType<IResourceGeneratingEffect>().ToList();

            for (int i = 0; i < effects.Count; i++)
            {
                IResourceGeneratingEffect effect = effects[i];
                // This reads the potential amount, not the current yield, so a conditional
                // generator counts even when its own condition is unmet. For example, a location
                // holding a ResourcePerTurnIfCharacterEffect for DependentResource qualifies with
                // no character present. Zero or negative amounts do not qualify, and the first
                // qualifying effect in the card's order is returned.
                if (effect.PotentialResourceGenerationAmount.GetAmount(DependentResource) > 0)
                {
                    return effect;
                }
            }

            return null;
        }
    }
}
