/*
 * An effect that grants Amount of Resource each turn, but only while a player-owned character
 * resides at the card's board position. CalculateResourceGeneration checks that condition on the
 * current board. PotentialResourceGenerationAmount always reports the full amount, so code that
 * reads the potential sees it even when the condition is unmet.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.Zones.Board;
using System;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Resources.Effects
{
    public class ResourcePerTurnIfCharacterEffect : EffectBase, IResourceGeneratingEffect, ILocalConditionLocationChoosingEffect, IAntiAggressivelyThemedEffect
    {
        /// <summary>
        /// Computed from Resource and Amount, so it is excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public ResourceAmount PotentialResourceGenerationAmount => new ResourceAmount(Resource, Amount);

        public Resource Resource { get; }
        public int Amount { get; }

        public ResourcePerTurnIfCharacterEffect(Resource resource, int amount, double value)
            : base(value)
        {
            Resource = resource;
            Amount = amount;
        }

        public override string GetDescription(EffectContext context)
        {
            // The format puts a plus sign on positive amounts, so 3 reads "+3", -2 reads "-2" and
            // 0 reads "0".
            return $"{Text.TextEmbed.Resource(Resource)} {Amount:+#;-#;0}/turn if character at location";
        }

        public override IEffectCore ToEffectCore(EffectContext context)
        {
            // The core takes the amount first and the resource second, the reverse of this
            // constructor's order.
            return new ResourcePerTurnIfCharacterEffectCore(Amount, Resource);
        }

        public (ResourceAmount Amount, string? Description) CalculateResourceGeneration(GameState state, Card card, IServiceProvider serviceProvider)
        {
            ImmutableArray<Card> residents = serviceProvider.GetRequiredService<IBoardService>().GetResidentCards(state, card.BoardPosition);

            for (int i = 0; i < residents.Length; i++)
            {
                // The first resident that is both a character and owned by the player decides the
                // result, and its name goes into the description.
                if (residents[i].CardType == CardType.Character && residents[i].IsOwnedByPlayer)
                {
                    return (new ResourceAmount(Resource, Amount), $"{Amount:+#;-#;0}/turn from character at location ({residents[i].Name})");
                }
            }

            // With no such resident, the effect yields ResourceAmount.Free and no description.
            return (ResourceAmount.Free, null);
        }

        public double GetLocationWeight(GameState state, Card location, IServiceProvider serviceProvider)
        {
            // Any ResourcePerTurnIfCharacterEffect already on the location, for any resource,
            // raises the weight from 1 to 4.
            foreach (var effect in location.Effects)
            {
                if (effect is ResourcePerTurnIfCharacterEffect)
                {
                    return 4;
                }
            }

            return 1;
        }

        bool IAntiAggressivelyThemedEffect.IsAntiAggressivelyThemed()
        {
            // Only Supplies is exempt from the anti-aggressive theme.
            return Resource != Resource.Supplies;
        }
    }
}
