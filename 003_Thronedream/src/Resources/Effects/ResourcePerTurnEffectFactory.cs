/*
 * Builds the list of candidate effects that give a resource every turn with no condition, for
 * effect synthesis, with one batch per resource kind. CreateEffects checks each resource against
 * the peer effects already chosen. It scales the resource's base unit value by console variables
 * and by a multiplier tied to the synthesis location, then hands that unit value to
 * EffectFactoryHelper.GetEffects, which builds the effects through GetValue. The constructor
 * fetches the console variables once, but their Value is read on every CreateEffects call, so a
 * change to them applies to later calls.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Text;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Thronedream.Model.Resources.Effects
{
    internal class ResourcePerTurnEffectFactory : ResourcePerTurnEffectFactoryBase
    {
        /// <summary>
        /// When set, this is the only resource offered; null means every resource is considered.
        /// </summary>
        private readonly Resource? GenerateOnlyResource;
        private readonly ResourceGeneratingEffectValueMultiplierConsoleVar ResourceGeneratingEffectValueMultiplierConsoleVar;
        private readonly ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar;
        private readonly ResourceGeneratingEffectValueMultiplier_GlobalConditionConsoleVar ResourceGeneratingEffectValueMultiplier_GlobalConditionConsoleVar;

        public ResourcePerTurnEffectFactory(
            IGameParameters gameParameters, 
            IConsoleVariables consoleVariables, 
            Resource? generateOnlyResource = null) 
            : base(gameParameters, consoleVariables)
        {
            ResourceGeneratingEffectValueMultiplierConsoleVar = consoleVariables.GetVar<ResourceGeneratingEffectValueMultiplierConsoleVar>();
            ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar = consoleVariables.GetVar<ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar>();
            ResourceGeneratingEffectValueMultiplier_GlobalConditionConsoleVar = consoleVariables.GetVar<ResourceGeneratingEffectValueMultiplier_GlobalConditionConsoleVar>();
            GenerateOnlyResource = generateOnlyResource;
        }

        protected override List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            var effects = new List<IEffect>();

            // Resources are visited in the order Enum.GetValues returns them, and the resulting
            // list keeps that order.
            foreach (Resource resource in Enum.GetValues(typeof(Resource)).Cast<Resource>())
            {
                if (GenerateOnlyResource != null && GenerateOnlyResource.Value != resource)
                {
                    continue;
                }

                // Once any peer effect is aggressively themed, Supplies is the only resource still
                // offered.
                if (resource != Resource.Supplies && effectContext.PeerEffects.Any(e => IAggressivelyThemedEffect.IsAggressivelyThemed(e)))
                {
                    continue;
                }

                // Loyalty planning is exempt from this rule, so a second effect for the same
                // resource may be offered there; at any other location, a peer
                // ResourcePerTurnEffect for this resource excludes it.
                if (effectContext.Location != EffectLocation.Planning_Character_Loyalty
                    && effectContext.PeerEffects.Any(e => e is ResourcePerTurnEffect ec && ec.Resource == resource))
                {
                    // Restrict weird stacks
                    continue;
                }

                double unitValue = GameParameters.ResourceGenerationUnitValue[resource];

                unitValue *= ResourceGeneratingEffectValueMultiplierConsoleVar.Value;

                // The three location checks compare against different values, so at most one extra
                // multiplier applies on top of the general console multiplier.
                if (effectContext.Location == EffectLocation.Planning_ConditionLocal)
                {
                    unitValue *= ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar.Value;
                }

                if (effectContext.Location == EffectLocation.Planning_ConditionGlobal)
                {
                    unitValue *= GameParameters.GlobalConditionValueMultiplier * ResourceGeneratingEffectValueMultiplier_GlobalConditionConsoleVar.Value;
                }

                if (effectContext.Location == EffectLocation.Planning_Character_Loyalty)
                {
                    unitValue *= GameParameters.MaxLoyaltyEffectValueMultiplier;
                }

                // The next-to-last argument is 1 at Planning_Location and -8 elsewhere. The last
                // is the smaller of 8 and the limit the base class derives from other
                // resource-generating peers.
                var effectAmounts = EffectFactoryHelper.GetEffects(amount => GetValue(amount, unitValue), minValue, maxValue, amount => new ResourcePerTurnEffect(
                    resource,
                    amount,
                    GetValue(amount, unitValue)),
                    effectContext.Location == EffectLocation.Planning_Location ? 1 : -8,
                    Math.Min(8, GetMaxAmountGivenOtherResourceGenEffects(effectContext)));

                // Effects with a zero amount are dropped here, whatever the helper returns.
                effects.AddRange(effectAmounts.Where(e => e is ResourcePerTurnEffect ec && ec.Amount != 0));
            }

            return effects;
        }

        private double GetValue(int amount, double unitValue)
        {
            // Negative amounts are scaled by an extra multiplier, so a cost is valued differently
            // from a gain of the same size. With unitValue 2 and a negative multiplier of 1.5,
            // amount 3 gives 6 while amount -3 gives -9.
            return amount * unitValue * (amount >= 0 ? 1 : GameParameters.ResourceGenerationNegativeValueMultiplier);
        }
    }
}
