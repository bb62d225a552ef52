/*
 * Generates ChangeSpecificCardCostEffect candidates for each resource and each card in hand, each
 * priced from a per-unit resource value. Resources that a peer ResourceEffect already touches are
 * skipped, and so are cards that a peer effect already targets. Pivotal events may only target
 * take-action goal cards or cards that match the act goal (locations for ExpandDomainActGoal,
 * units for RaiseArmyActGoal). Other locations exclude take-action goal cards instead.
 * EffectFactoryHelper turns each resource and card pair into the range of amounts whose value fits
 * between minValue and maxValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Acts.Goals;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.Resources.Effects;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Cards.Effects
{
    class ChangeSpecificCardCostEffectFactory : IEffectFactory
    {
        /// <summary>
        /// This float defaults to 1. It is read only for the Threat_Action location, where it is
        /// used as an absolute value.
        /// </summary>
        [ConsoleVar("ChangeSpecificCardCost_ThreatAction_ValueMultiplier", 1f, "The value of a card getting more expensive in a threat action is the normal resource cost change multiplied by this value.")]
        internal class ThreatActionValueMultiplierConsoleVar : ConsoleVariableFloat
        { }

        private readonly IGameParameters GameParameters;
        private readonly IResourceValuator ResourceValuator;
        private readonly IZoneService ZoneService;

        private readonly ThreatActionValueMultiplierConsoleVar ThreatActionValueMultiplier;

        public ChangeSpecificCardCostEffectFactory(IGameParameters gameParameters, IResourceValuator resourceValuator, IZoneService zoneService, IConsoleVariables consoleVariables)
        {
            GameParameters = gameParameters;
            ResourceValuator = resourceValuator;
            ZoneService = zoneService;

            ThreatActionValueMultiplier = consoleVariables.GetVar<ThreatActionValueMultiplierConsoleVar>();
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            var effects = new List<IEffect>();

            var cards = ZoneService.GetCardsInHand(effectContext.State);

            // only one change cost effect per threat action
            if (effectContext.Location == EffectLocation.Threat_Action)
            {
                if (effectContext.PeerEffects.Any(e => e is ChangeSpecificCardCostEffect))
                {
                    return new List<IEffect>();
                }
            }

            double amountMultiplier;
            // Math.Abs keeps a negative console setting from flipping the sign of threat values.
            // Every other location uses the game parameter as it is.
            if (effectContext.Location == EffectLocation.Threat_Action)
            {
                amountMultiplier = Math.Abs(ThreatActionValueMultiplier.Value);
            }
            else
            {
                amountMultiplier = GameParameters.ChangeSpecificCardCost_Value_AmountMultiplier;
            }

            foreach (Resource resource in Enum.GetValues(typeof(Resource)).Cast<Resource>())
            {
                if (effectContext.PeerEffects.Any(e => e is ResourceEffect re && re.Resource == resource))
                {
                    continue;
                }

                // Each candidate's value is unitValue times its amount. For example, with
                // unitValue 0.5 an amount of -2 is worth -1. The sign of the value therefore
                // follows the amount.
                double unitValue = ResourceValuator.ConvertToAmount(resource, -1) * amountMultiplier;

                foreach (var card in cards)
                {
                    if (effectContext.PeerEffects.Any(e => e is ChangeSpecificCardCostEffect ce && ce.TargetID == card.ID))
                    {
                        continue;
                    }

                    // At pivotal events a card passes if it is a take-action goal card or if it
                    // matches the current act goal. For example, under RaiseArmyActGoal a Unit
                    // card is kept and a Location card is skipped.
                    if (effectContext.Location.IsPivotalEvent())
                    { 
                        if(!IsTakeActionActGoalCard(card)
                        && !(effectContext.State.Act.GoalCondition is ExpandDomainActGoal && card.CardType == CardType.Location)
                        && !(effectContext.State.Act.GoalCondition is RaiseArmyActGoal && card.CardType == CardType.Unit))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // Outside pivotal events, take-action goal cards are never offered as
                        // cost-change targets.
                        if(IsTakeActionActGoalCard(card))
                        {
                            continue;
                        }
                    }

                    // Both Oppotunities and complications are equally valuable
                    var allIntensities = EffectFactoryHelper.GetEffects(unitValue,
                        minValue,
                        maxValue,
                        a => new ChangeSpecificCardCostEffect(resource, a, card.ID, unitValue * a),
                        minAmount: -card.Cost.GetAmount(resource));

                    // minAmount is set to minus the card's current cost in this resource. For
                    // example, a card costing 3 gets -3, so the largest reduction offered matches
                    // what the card costs.
                    effects.AddRange(allIntensities);
                }
            }

            return effects;
        }

        /// <summary>
        /// A card counts as a take-action act goal card as soon as any of its effects is a
        /// CannotBeDiscardedEffect.
        /// </summary>
        static bool IsTakeActionActGoalCard(Card card)
        {
            foreach(var effect in card.Effects)
            {
                if(effect is CannotBeDiscardedEffect)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
