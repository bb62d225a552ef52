/*
 * Builds the list of candidate effects that give a resource every turn only while a character is
 * present, for effect synthesis. For each resource that passes the peer-effect filters,
 * CreateEffects turns the value range into a range of whole amounts using a scaled unit value. It
 * can cap the top amount against the unconditional unit value, caps it again by the base class
 * limit, and adds one effect per amount. Unlike the unconditional factory, only the general and
 * local-condition multipliers apply here, and amounts are never negative.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Thronedream.Model.Resources.Effects
{
    internal class ResourcePerTurnIfCharacterEffectFactory : ResourcePerTurnEffectFactoryBase
    {
        private readonly ResourceGeneratingEffectValueMultiplierConsoleVar ResourceGeneratingEffectValueMultiplierConsoleVar;
        private readonly ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar;
        private readonly ConditionalResourceGeneratingEffectsCappingConsoleVar ConditionalResourceGeneratingEffectsCapping;

        public ResourcePerTurnIfCharacterEffectFactory(IGameParameters gameParameters, IConsoleVariables consoleVariables) : base(gameParameters, consoleVariables)
        {
            ResourceGeneratingEffectValueMultiplierConsoleVar = consoleVariables.GetVar<ResourceGeneratingEffectValueMultiplierConsoleVar>();
            ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar = consoleVariables.GetVar<ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar>();
            ConditionalResourceGeneratingEffectsCapping = consoleVariables.GetVar<ConditionalResourceGeneratingEffectsCappingConsoleVar>();
        }

        protected override List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            var effects = new List<IEffect>();

            // A peer ColocatedCharactersGetLoyaltyModifierAtEndOfTurnEffect suppresses every
            // candidate, and an empty list is returned.
            if (!effectContext.PeerEffects.Any(e => e is ColocatedCharactersGetLoyaltyModifierAtEndOfTurnEffect))
            {
                foreach (Resource resource in Enum.GetValues(typeof(Resource)).Cast<Resource>())
                {
                    // With an aggressively themed peer, only Supplies remains.
                    if (resource != Resource.Supplies && effectContext.PeerEffects.Any(e => IAggressivelyThemedEffect.IsAggressivelyThemed(e)))
                    {
                        continue;
                    }

                    // A peer of this same effect type for this resource excludes the resource.
                    if (effectContext.PeerEffects.Any(e => e is ResourcePerTurnIfCharacterEffect ec && ec.Resource == resource))
                    {
                        // Restrict weird stacks
                        continue;
                    }

                    double unitValue = GameParameters.ResourceGenerationIfCharacterUnitValue[resource];

                    unitValue *= ResourceGeneratingEffectValueMultiplierConsoleVar.Value;

                    if (effectContext.Location == EffectLocation.Planning_ConditionLocal)
                    {
                        unitValue *= ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar.Value;
                    }

                    // Amounts start at 1 or more and give only values inside the range. With
                    // unitValue 2, minValue 3 and maxValue 9, minAmount is 2 and maxAmount is 4,
                    // which gives values 4, 6 and 8. If maxAmount ends below minAmount, no effect
                    // is added for this resource.
                    int minAmount = (int)Math.Max(1, Math.Ceiling(minValue / unitValue));
                    int maxAmount = (int)Math.Floor(maxValue / unitValue);

                    // A capping value of -1 turns the cap off.
                    if (ConditionalResourceGeneratingEffectsCapping.Value != -1)
                    {
                        double regularUnitValue = GameParameters.ResourceGenerationUnitValue[resource];

                        regularUnitValue *= ResourceGeneratingEffectValueMultiplierConsoleVar.Value;

                        if (effectContext.Location == EffectLocation.Planning_ConditionLocal)
                        {
                            regularUnitValue *= ResourceGeneratingEffectValueMultiplier_LocalConditionConsoleVar.Value;
                        }

                        // The cap ties the conditional amount to how many conditional units match
                        // one unconditional unit, plus the capping value. With a regular unit
                        // value of 3, a conditional one of 2 and capping 1, the cap is floor(1.5)
                        // + 1 = 2.
                        maxAmount = Math.Min(maxAmount, (int)Math.Floor(regularUnitValue / unitValue) + ConditionalResourceGeneratingEffectsCapping.Value);
                    }

                    maxAmount = Math.Min(maxAmount, GetMaxAmountGivenOtherResourceGenEffects(effectContext));

                    for (int amount = minAmount; amount <= maxAmount; amount++)
                    {
                        if (amount == 0)
                        {
                            continue;
                        }

                        // The value is amount times unitValue with no negative multiplier, since
                        // amounts here are always positive.
                        effects.Add(new ResourcePerTurnIfCharacterEffect(resource, amount, amount * unitValue));
                    }
                }
            }

            return effects;
        }
    }
}
