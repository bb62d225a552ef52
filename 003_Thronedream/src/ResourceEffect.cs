/*
 * ResourceEffect adds a signed amount of one resource when its card is played or its event option
 * is chosen, and records that change as a state change. It also supplies event themes and text,
 * and makes cost weight in its own resource zero. For a single-effect action card, it lists the
 * player's cards in play that can generate that resource as dependencies. ResourceEffectFactory
 * proposes candidate ResourceEffects during synthesis, under rules that depend on the location.
 * Planning actions skip the player's largest resource, threat actions scale the value by a console
 * variable, and elsewhere any resource already used by a peer effect is skipped.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;
using Telmetra.Utility;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Effects;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis.Dependency;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Text;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;

namespace Telmetra.Thronedream.Model.Resources.Effects
{
    // Gold
    // Supplies
    // Influence
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    internal class ResourceEffect : EffectBase, IOnPlayEffect, IEventEffect, ICostResourceWeightModifyingEffect,
        IDependencyDefiningEffect
    {
        public Resource Resource { get; }

        /// <summary>
        /// Signed: the description prints the sign, and the event themes treat a positive amount as
        /// a gain and zero or a negative amount as a loss.
        /// </summary>
        public int Amount { get; }

        /// <summary>
        /// The parameter names match the property names, so a serialized effect can be rebuilt;
        /// value goes to the base class.
        /// </summary>
        [JsonConstructor]
        public ResourceEffect(Resource resource, int amount, double value) :
            base(value)
        {
            Resource = resource;
            Amount = amount;
        }

        /// <summary>
        /// Only the resource is compared, so +2 gold and -1 gold count as similar while amount and
        /// sign are ignored.
        /// </summary>
        public override bool IsSimilarTo(IEffect other)
        {
            return other is ResourceEffect rEffect && rEffect.Resource == Resource;
        }

        public override string GetDescription(EffectContext context)
        {
            // The format shows an explicit sign, for example Amount 3 gives "+3", -2 gives "-2"
            // and 0 gives "0".
            return
                $"{TextEmbed.Resource(Resource)} {Amount:+#;-#;0}";
        }

        public override IEffectCore ToEffectCore(EffectContext context)
        {
            // The core keeps only amount and resource; the synthesis value passed to the base is
            // not carried over.
            return new ResourceEffectCore(Amount, Resource);
        }

        public GameState OnPlay(GameState state, Card card, IServiceProvider ServiceProvider)
        {
            // Playing the card and choosing this as an event option both apply the same change
            // through OnTrigger.
            return OnTrigger(state);
        }

        public GameState OnChosen(GameState state, IServiceProvider serviceProvider)
        {
            return OnTrigger(state);
        }

        public IReadOnlyList<EventEffectConcept> GetPossibleConcepts(GameState state, IServiceProvider serviceProvider)
        {
            // Picks two titles and keys by resource and by sign, and a zero amount falls into the
            // loss themes; a resource outside the three cases throws.
            switch (Resource)
            {
                case Resource.Gold:
                    if (Amount > 0)
                    {
                        return new List<EventEffectConcept>
                        {
                            new EventEffectConcept("The Treasury", "treasury"),
                            new EventEffectConcept("The Bounty", "bounty")
                        };
                    }

                    return new List<EventEffectConcept>
                    {
                        new EventEffectConcept("The Debt", "debt"),
                        new EventEffectConcept("The Tribute", "tribute")
                    };
                case Resource.Supplies:
                    if (Amount > 0)
                    {
                        return new List<EventEffectConcept>
                        {
                            new EventEffectConcept("The Harvest", "harvest"),
                            new EventEffectConcept("The Caravan", "caravan")
                        };
                    }

                    return new List<EventEffectConcept>
                    {
                        new EventEffectConcept("The Shortage", "shortage"),
                        new EventEffectConcept("The Requisition", "requisition")
                    };
                case Resource.Influence:
                    if (Amount > 0)
                    {
                        return new List<EventEffectConcept>
                        {
                            new EventEffectConcept("Alliance", "alliance"),
                            new EventEffectConcept("The Crowd", "crowd")
                        };
                    }

                    return new List<EventEffectConcept>
                    {
                        new EventEffectConcept("Scandal", "scandal"),
                        new EventEffectConcept("Dissent", "dissent")
                    };
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private GameState OnTrigger(GameState state)
        {
            // The resources are updated first, so the state change below is built from the
            // already-updated state while recording the requested amount.
            state = state.WithResources(state.Resources.AddStayingNonNegative(new ResourceAmount(Resource, Amount)));
            var change = new ResourcesModifiedStateChange(state, new ResourceAmount(Resource, Amount));
            state = state.AddStateChange(change);
            return state;
        }

        public double GetResourceWeightMultiplier(Resource resource)
        {
            // Returns 0 for the granted resource and 1 for every other one, so costs in the
            // resource this effect grants carry no weight.
            return resource == Resource ? 0 : 1;
        }

        #region IDependencyDefiningEffect

        bool IDependencyDefiningEffect.AreCompatible(Card source, CardType targetCardType,
            ImmutableArray<IEffect> effects, IServiceProvider serviceProvider)
        {
            // False exactly when the target is an action card and this is its only effect, which
            // is the same case where GetPossibleDependencies searches for dependencies.
            return targetCardType != CardType.Action || effects.Length > 1;
        }

        (ImmutableArray<(int CardID, ImmutableArray<IEffect> Effects)> Dependencies, ImmutableRandom Random)
            IDependencyDefiningEffect.GetPossibleDependencies(GameState state, ImmutableRandom random,
                CardType cardType,
                ImmutableArray<IEffect> effects, IServiceProvider serviceProvider)
        {
            // Only a single-effect action card gets dependencies; every other case falls through
            // to the empty result.
            if (cardType == CardType.Action && effects.Length == 1)
            {
                // Created lazily, so it stays null when no card qualifies and the shared Empty
                // array is returned instead.
                List<(int CardID, ImmutableArray<IEffect> Effects)> dependencies = null;
                var zoneService = serviceProvider.GetRequiredService<IZoneService>();
                var effectService = serviceProvider.GetRequiredService<IEffectService>();
                var playerCards = zoneService.GetCardsInPlay(state, CardOwnershipQuery.Player);
                for (int i = 0; i < playerCards.Length; i++)
                {
                    var card = playerCards[i];
                    var generatingEffects = effectService.GetEffects<IResourceGeneratingEffect>(state, card, false);
                    for (int j = 0; j < generatingEffects.Length; j++)
                    {
                        var generatingEffect = generatingEffects[j];
                        // Each generating effect that can produce this resource adds an entry, so
                        // a card with two such effects appears twice with the same effect list.
                        if (generatingEffect != null &&
                            generatingEffect.PotentialResourceGenerationAmount.GetAmount(Resource) > 0)
                        {
                            if (dependencies == null)
                            {
                                dependencies = new List<(int CardID, ImmutableArray<IEffect> Effects)>();
                            }

                            dependencies.Add((card.ID, effects));
                        }
                    }
                }

                if (dependencies != null)
                {
                    // No random draws are made, so the random state is handed back unchanged.
                    return (dependencies.ToImmutableArray(), random);
                }
            }

            return (ImmutableArray<(int CardID, ImmutableArray<IEffect> Effects)>.Empty, random);
        }

        #endregion
    }

    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    internal class ResourceEffectFactory : IEffectFactory
    {
        private readonly IResourceValuator ResourceValuator;
        private readonly ThreatActionValueMultiplierConsoleVar ThreatActionValueMultiplier;

        /// <summary>
        /// Defaults to 1.25, for example a unit value of 2 becomes 2.5 for threat actions.
        /// </summary>
        [ConsoleVarAttribute("ResourceEffect_ThreatAction_ValueMultiplier", 1.25f,
            "The value of losing resource in a threat action is the normal value multiplied by this.")]
        internal class ThreatActionValueMultiplierConsoleVar : ConsoleVariableFloat
        {
            public ThreatActionValueMultiplierConsoleVar() : base()
            {
            }
        }

        public ResourceEffectFactory(IResourceValuator resourceValuator, IConsoleVariables consoleVariables)
        {
            ResourceValuator = resourceValuator;
            ThreatActionValueMultiplier = consoleVariables.GetVar<ThreatActionValueMultiplierConsoleVar>();
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue,
            EffectSynthesisContext effectContext)
        {
            var result = new List<IEffect>();
            // Planning actions offer at most one resource effect per card, and never the resource
            // the player currently holds most of.
            if (effectContext.Location == EffectLocation.Planning_Action)
            {
                // Don't repeat resource-effect based action
                if (effectContext.PeerEffects.Any(e =>
                        e is ResourceEffect || e is Model.Units.Effects.DealDamageToAllThreatUnitsEffect))
                {
                    return result;
                }
                // Gold is avoided unless supplies or influence is strictly greater than both other
                // resources. For example, gold 3, supplies 5 and influence 5 has no strict
                // maximum, so gold is avoided; gold 5, supplies 5 and influence 1 also avoids
                // gold.
                var resources = effectContext.State.Resources;
                // Don't offer the resource the player has most of
                Resource avoidResource = Resource.Gold;
                if (resources.Supplies > resources.Gold && resources.Supplies > resources.Influence)
                {
                    avoidResource = Resource.Supplies;
                }
                else if (resources.Influence > resources.Gold && resources.Influence > resources.Supplies)
                {
                    avoidResource = Resource.Influence;
                }

                foreach (var resource in Enum.GetValues(typeof(Resource)).Cast<Resource>())
                {
                    if (resource != avoidResource)
                    {
                        // The result of ConvertToAmount for 1 serves as the value of one unit, and
                        // a candidate of amount a gets value unitValue * a. The amount bounds
                        // passed are the full int range, so no limit is set here beyond minValue
                        // and maxValue.
                        double unitValue = this.ResourceValuator.ConvertToAmount(resource, 1);
                        result.AddRange(
                            EffectFactoryHelper.GetEffects(unitValue, minValue, maxValue,
                                a => new ResourceEffect(resource, a, unitValue * a), int.MinValue, int.MaxValue));
                    }
                }
            }
            else if (effectContext.Location == EffectLocation.Threat_Action)
            {
                // Don't repeat resource-effect based action
                // Don't generate without peer effects
                if (effectContext.PeerEffects.Count == 0 || effectContext.PeerEffects.Any(e =>
                        e is ResourceEffect || e is Model.Cards.Effects.ChangeSpecificCardCostEffect))
                {
                    return result;
                }

                foreach (var resource in Enum.GetValues(typeof(Resource)).Cast<Resource>())
                {
                    // Math.Abs keeps the scale positive, so a console value of -1.25 acts like
                    // 1.25; a unit value of 2 becomes 2.5.
                    double unitValue = this.ResourceValuator.ConvertToAmount(resource, 1) * Math.Abs(ThreatActionValueMultiplier.Value);
                    result.AddRange(
                        EffectFactoryHelper.GetEffects(unitValue, minValue, maxValue,
                            a => new ResourceEffect(resource, a, unitValue * a), int.MinValue, int.MaxValue));
                }
            }
            else
            {
                // Elsewhere each resource is checked on its own, so a peer that already uses gold,
                // as a resource effect or a cost change, removes only the gold candidates while
                // supplies and influence are still offered.
                foreach (var resource in Enum.GetValues(typeof(Resource)).Cast<Resource>())
                {
                    // Don't repeat same resource
                    if (!effectContext.PeerEffects.Any(e =>
                            (e is ResourceEffect resourceEffect && resourceEffect.Resource == resource) ||
                            (e is Model.Cards.Effects.ChangeSpecificCardCostEffect costEffect &&
                             costEffect.Resource == resource)))
                    {
                        double unitValue = this.ResourceValuator.ConvertToAmount(resource, 1);
                        result.AddRange(
                            EffectFactoryHelper.GetEffects(unitValue, minValue, maxValue,
                                a => new ResourceEffect(resource, a, unitValue * a), int.MinValue, int.MaxValue));
                    }
                }
            }

            return result;
        }
    }
}
