/*
 * Lets a character yield one unit per turn of whichever resource its location produces first.
 * ResourceService calls CalculateResourceGeneration with the game state and the card carrying this
 * effect. The method finds the location card at that card's board position, skips it if it is
 * pillaged, and reads the location's own resource-generating effects in order. Marking the effect
 * as anti-aggressively themed lets the factory keep it apart from aggressively themed effects.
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
    public class GenerateOneMoreOfFirstResourceEffect : EffectBase, IResourceGeneratingEffect, IAntiAggressivelyThemedEffect
    {
        private static readonly List<string> _PlayerExplanations = new List<string>
        {
            $"<title>Generate First Resource X</title> - Generates +X/turn of the first resource this character's location generates."
        };

        /// <summary>
        /// Reports Free as its potential amount, whatever the location makes, and is left out of
        /// JSON serialization.
        /// </summary>
        [JsonIgnore]
        public ResourceAmount PotentialResourceGenerationAmount { get; } = ResourceAmount.Free;

        public GenerateOneMoreOfFirstResourceEffect(double value) : base(value)
        {
        }

        public override string GetDescription(EffectContext context)
        {
            return $"Generate First Resource +1";
        }

        public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
        {
            return _PlayerExplanations;
        }

        public override IEffectCore ToEffectCore(EffectContext context) => new GenerateOneMoreOfFirstResourceEffectCore();

        public (ResourceAmount Amount, string Description) CalculateResourceGeneration(GameState state, Card card, IServiceProvider serviceProvider)
        {
            // Both services come from the provider passed in on each call, so the effect instance
            // holds no service references of its own.
            IBoardService boardService = serviceProvider.GetRequiredService<IBoardService>();
            ILocationPillagedDeterminer locationPillagedDeterminer = serviceProvider.GetRequiredService<ILocationPillagedDeterminer>();

            // A null location, where no location card sits at that board position, yields nothing,
            // and so does a pillaged one.
            Card location = boardService.GetLocationCard(state, card.BoardPosition);
            if (location != null && !locationPillagedDeterminer.IsLocationPillaged(location))
            {
                List<IResourceGeneratingEffect> locationResourceGeneratingEffects = location.Effects.OfType<IResourceGeneratingEffect>().ToList();
                for (int i = 0; i < locationResourceGeneratingEffects.Count; i++)
                {
                    // Only the declared potential amount is read, not the location effect's actual
                    // per-turn result, so that effect's own conditions do not affect the choice.
                    ResourceAmount potentialResourceGenerationAmount = locationResourceGeneratingEffects[i].PotentialResourceGenerationAmount;
                    // Effects whose potential converts to zero or less are skipped, and the first
                    // positive one wins. Example: a location listing a zero-potential effect and
                    // then one producing 2 Supplies gives +1 Supplies.
                    if (potentialResourceGenerationAmount.ConvertedTotal > 0)
                    {
                        // Exactly one unit of that effect's dominant resource is returned, however
                        // much the location makes, with a description naming the location.
                        return (new ResourceAmount(potentialResourceGenerationAmount.DominantResource, 1), $"+1/turn of the first resource {location.Name} generates per turn.");
                    }
                }
            }

            // No location, a pillaged location or no positive producer all give Free and a null
            // description.
            return (ResourceAmount.Free, null);
        }
    }
}
