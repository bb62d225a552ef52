/*
 * Builds the action card that represents a take-action goal, then creates the goal that points to
 * it. The card's cost and the goal's threat values depend on the goal's resource and the current
 * act. The card is moved into the hand before the goal is built, so the goal takes its ID from the
 * card that call returns.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.ActGoals;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Acts.Goals
{
    internal partial class TakeActionActGoalApplier
    {
        // The goal is an action card in the hand, costing the act's amount of the goal's resource: playing it meets the goal.
        private GameState ApplyGoal(GameState state, TakeActionActGoalCore actGoalCore, string imageData, bool withWinConstraint)
        {
            int numAct = state.Act.NumAct;
            var resource = actGoalCore.Resource;
            // Act lookups use different bases. ValuesByAct is zero-based, so act 2 reads index 1,
            // while the modifier tables below are indexed by the act number itself, so act 2 reads
            // [2]. With a win constraint the last-act cost is used whatever the act.
            var costParam = withWinConstraint
                ? this.ResourceCostParams[resource].LastActWithWinConstraint
                : this.ResourceCostParams[resource].ValuesByAct[numAct - 1];

            // ID -1 marks a card not yet in the card list. The cost is cast to int, so any
            // fraction in the parameter value is truncated toward zero.
            var card = new Card(-1, CardSource.Planning, CardType.Action, true, new ResourceAmount(resource, (int)costParam.Value), ImmutableArray<IEffect>.Empty)
                .WithName(actGoalCore.CardName)
                .WithFlavourText(actGoalCore.CardFlavorText)
                .WithImageID(imageData);
            (state, card) = this.ZoneChangingService.MoveCardToHand(state, card);

            var actGoal = new TakeActionActGoal(
                this.ThreatIncreaseModifiers[resource][numAct].Multiplier,
                this.CompletionThreatDeltas[resource][numAct].Value,
                card.ID);
            return AddGoalToState(state, actGoal, withWinConstraint);
        }
    }
}
