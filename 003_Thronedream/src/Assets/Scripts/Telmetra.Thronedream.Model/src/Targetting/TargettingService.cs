/*
 * Moves the game into and out of target selection. PlayerToSelectTargetCard switches the step and
 * stores a TargetData. OnTargetSelected must come after it: it checks the pick against the stored
 * list, runs the stored callback, then returns to the action phase with the target data cleared.
 */
using System;
using System.Collections.Immutable;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Targetting
{
    class TargettingService : ITargettingService
    {
        private readonly IServiceProvider ServiceProvider;

        public TargettingService(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }
        #region ITargettingService Members

        public GameState PlayerToSelectTargetCard(GameState state, Card card, ImmutableArray<int> cardIDs, IOnTargetInteracted onTargetSelected, string instruction)
        {
            return state.WithStep(GameStep.PlayerTargetSelection).WithTargetData(new TargetData(card.ID, cardIDs, onTargetSelected, instruction));
        }

        public GameState OnTargetSelected(GameState state, Card sourceCard, Card targetCard)
        {
            // Each check throws InvalidOperationException before the callback runs, so a rejected
            // pick leaves the state untouched.
            if (state.TargetData == null) throw new System.InvalidOperationException("There is no target data to process.");
            if (!state.TargetData.ValidTargets.Contains(targetCard.ID)) throw new System.InvalidOperationException("The selected card is not a valid target.");

            // The callback sees the state with TargetData still set, and any step it sets is
            // overwritten on the next line.
            state = state.TargetData.OnTargetInteracted.OnTargetSelected(state, sourceCard, targetCard.ID, ServiceProvider);

            return state.WithStep(GameStep.PlayerActionPhase).WithTargetData(null);
        }

        #endregion
    }
}
