/*
 * Defines an effect that yields a resource each turn while a player-owned unit shares the card's
 * board position. Its factory produces priced candidates for effect synthesis. The factory offers
 * each resource over every whole amount whose value falls within the requested range, after
 * scaling by game parameters and console-variable multipliers and applying caps. Peer effects on
 * the same card can exclude resources or rule out all candidates.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Text;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Thronedream.Model.Resources.Effects
{
    public class ResourcePerTurnIfUnitEffect : EffectBase, IResourceGeneratingEffect, IEffect, ILocalConditionLocationChoosingEffect, IAntiAggressivelyThemedEffect
    {
        [JsonIgnore]
        public ResourceAmount PotentialResourceGenerationAmount => new ResourceAmount(Resource, Amount);

        public Resource Resource { get; }
        public int Amount { get; }

        public ResourcePerTurnIfUnitEffect(Resource resource, int amount, double value)
            : base(value)
        {
            Resource = resource;
            Amount = amount;
        }

        public override string GetDescription(EffectContext context)
        {
            // The format gives "+3" for 3, "-2" for -2 and "0" for 0.
            return $"{TextEmbed.Resource(Resource)} {Amount:+#;-#;0}/turn if unit at location";
        }

        public override IEffectCore ToEffectCore(EffectContext context)
        {
            return new Core.Effects.ResourcePerTurnIfUnitEffectCore(Amount, Resource);
        }

        /// <summary>
        /// Checks the cards at this card's board position in order. The first player-owned unit
        /// gives the full Amount and is named in the text, and extra units add nothing. With no
        /// such unit the result is ResourceAmount.Free with a null description.
        /// </summary>
        public (ResourceAmount Amount, string Description) CalculateResourceGeneration(
            GameState state, Cards.Card card, IServiceProvider serviceProvider)
        {
            var boardService = serviceProvider.GetRequiredService<Zones.Board.IBoardService>();
            var residentCards = boardService.GetResidentCards(state, card.BoardPosition);
            for (var i = 0; i < residentCards.Length; ++i)
            {
                if (residentCards[i].CardType == CardType.Unit && residentCards[i].IsOwnedByPlayer)
                {
                    return (new ResourceAmount(Resource, Amount), $"{Amount:+#;-#;0}/turn from unit at location ({residentCards[i].Name})");
                }
            }
            return (ResourceAmount.Free, null);
        }

        /// <summary>
        /// Gives weight 4 to a location that already has any effect of this type, whatever its
        /// resource, and 1 otherwise.
        /// </summary>
        public double GetLocationWeight(GameState state, Cards.Card location, IServiceProvider serviceProvider)
        {
            for (int i = 0; i < location.Effects.Length; ++i)
            {
                if (location.Effects[i] is ResourcePerTurnIfUnitEffect)
                {
                    return 4;
                }
            }
            return 1;
        }

        bool IAntiAggressivelyThemedEffect.IsAntiAggressivelyThemed()
            => Resource != Resource.Supplies;
    }

    internal class ResourcePerTurnIfUnitEffectFactory : ResourcePerTurnEffectFactoryBase
    {
        private readonly ResourceGeneratingEffectValueMultiplierConsoleVar ResourceGeneratingEffectValueMultiplierConsoleVar;
        private readonly ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar;
        private readonly ConditionalResourceGeneratingEffectsCappingConsoleVar ConditionalResourceGeneratingEffectsCapping;

        public ResourcePerTurnIfUnitEffectFactory(IGameParameters gameParameters, IConsoleVariables consoleVariables)
            : base(gameParameters, consoleVariables)
        {
            ResourceGeneratingEffectValueMultiplierConsoleVar = consoleVariables.GetVar<ResourceGeneratingEffectValueMultiplierConsoleVar>();
            ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar = consoleVariables.GetVar<ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar>();
            ConditionalResourceGeneratingEffectsCapping = consoleVariables.GetVar<ConditionalResourceGeneratingEffectsCappingConsoleVar>();
        }

        protected override List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            var results = new List<IEffect>();

            // Any peer ColocatedUnitsDealLessDamageEffect rules out every candidate.
            var hasColocatedUnitsDealLessDamageEffect = effectContext.PeerEffects.Any(e =>
                    e is Units.Effects.ColocatedUnitsDealLessDamageEffect);

            if(hasColocatedUnitsDealLessDamageEffect)
            {
                return results;
            }

            foreach (Resource resource in Enum.GetValues(typeof(Resource)).Cast<Resource>())
            {
                // When any peer is aggressively themed, only Supplies is offered, matching the
                // theme check in the effect.
                if (resource != Resource.Supplies
                    && effectContext.PeerEffects.Any(e =>  IAggressivelyThemedEffect.IsAggressivelyThemed(e)))
                {
                    continue;
                }
                else if (effectContext.PeerEffects.Any(e =>  e is ResourcePerTurnIfUnitEffect f
                            && f.Resource == resource))
                {
                    continue;
                }

                double valuePerResource = GameParameters.ResourceGenerationIfUnitUnitValue[resource];
                valuePerResource *= ResourceGeneratingEffectValueMultiplierConsoleVar.Value;
                if (effectContext.Location == EffectLocation.Planning_ConditionLocal)
                {
                    valuePerResource *= ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar.Value;
                }

                // Example: minValue 5, maxValue 12 and valuePerResource 2 give minAmount max(1,
                // ceil(2.5)) = 3 and maxAmount floor(6) = 6, so the amounts are 3 to 6. The
                // minimum is never below 1.
                var minAmount = (int)Math.Max(1, Math.Ceiling(minValue / valuePerResource));
                var maxAmount = (int)Math.Floor(maxValue / valuePerResource);

                // If I am merely capping an existing resouce generating effect, but
                // I'm putting this one on the red chip tray.
                if (ConditionalResourceGeneratingEffectsCapping.Value != -1)
                {
                    // Both values are scaled by the same multipliers, so only their base ratio
                    // affects the cap.
                    var offChipTrayValuePerResource = GameParameters.ResourceGenerationUnitValue[resource];
                    offChipTrayValuePerResource *= ResourceGeneratingEffectValueMultiplierConsoleVar.Value;
                    if (effectContext.Location == EffectLocation.Planning_ConditionLocal)
                    {
                        offChipTrayValuePerResource *= ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar.Value;

                    }

                    // Example: unconditional value 3, conditional value 1.5 and capping 1 give
                    // floor(2) + 1 = 3 as the largest amount.
                    maxAmount = Math.Min(maxAmount,
                        (int)Math.Floor(offChipTrayValuePerResource / valuePerResource)
                            + ConditionalResourceGeneratingEffectsCapping.Value);
                }

                // The limit from the base class, based on the other resource-generating effects,
                // also caps the amount.
                maxAmount = Math.Min(maxAmount,
                    GetMaxAmountGivenOtherResourceGenEffects(effectContext));

                for (int i = minAmount; i <= maxAmount; ++i)
                {
                    if (i != 0)
                    {
                        // The effect's value grows linearly with the amount: i units cost i times
                        // the unit value.
                        results.Add(new ResourcePerTurnIfUnitEffect(resource, i, i * valuePerResource));
                    }
                }
            }

            return results;
        }
    }
}
