/*
 * Describes an act goal of keeping one location card: the player must still own it, unpillaged,
 * once the act's end turn arrives. GetText and IsGoalConditionMet look the card up by ID in the
 * current state on each call, so they see its latest ownership. GetActProgress compares only turn
 * numbers. The threat multiplier and completion delta are stored for callers, and nothing here
 * reads them.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Locations;
using System;

namespace Telmetra.Thronedream.Model.Acts.Goals
{
    /// <summary>
    /// Hold a location, unpillaged, until the end of the act.
    /// </summary>
    internal class DefendActGoal : IActGoal
    {
        public double ThreatValueIncreaseMultiplier { get; private set; }
        public int CompletionThreatTurnsDelta { get; private set; }
        public int LocationCardID { get; private set; }

        /// <summary>
        /// Nothing in this class changes these values after construction.
        /// </summary>
        public DefendActGoal(double threatValueIncreaseMultiplier, int completionThreatTurnsDelta, int locationCardID)
        {
            ThreatValueIncreaseMultiplier = threatValueIncreaseMultiplier;
            CompletionThreatTurnsDelta = completionThreatTurnsDelta;
            LocationCardID = locationCardID;
        }

        public string GetText(IServiceProvider serviceProvider, GameState state)
        {
            var card = serviceProvider.GetRequiredService<ICardService>().GetCard(state, LocationCardID);
            return $"Defend <b>{card.Name}</b> until turn {state.Act.NumEndTurn}";
        }

        public string? GetClarificationText(IServiceProvider serviceProvider, GameState state)
        {
            return default;
        }

        public ActProgress GetActProgress(IServiceProvider serviceProvider, GameState state)
        {
            // Example with act turns 1 to 11: the half-span is (11 - 1) / 2 = 5. Turns 1 to 5 (6
            // or more left) give InBeginning, turns 6 to 9 give InProgress, and turn 10 onward (1
            // or fewer left) gives InDanger. Integer division rounds an odd span down, so a span
            // of 9 gives 4.
            var numTurnsLeft = state.Act.NumEndTurn - state.NumTurn;
            if (numTurnsLeft <= 1)
            {
                return ActProgress.InDanger;
            }
            else if (numTurnsLeft <= (state.Act.NumEndTurn - state.Act.NumStartTurn) / 2)
            {
                return ActProgress.InProgress;
            }
            else
            {
                return ActProgress.InBeginning;
            }
        }

        public bool IsGoalConditionMet(IServiceProvider serviceProvider, GameState state)
        {
            var card = serviceProvider.GetRequiredService<ICardService>().GetCard(state, LocationCardID);
            var pillagedDeterminer = serviceProvider.GetRequiredService<ILocationPillagedDeterminer>();
            // Met only from the end turn on, so it is false earlier even if the location is safe.
            // At the end turn, losing ownership or a pillaged location fails it.
            return state.NumTurn >= state.Act.NumEndTurn && card.IsOwnedByPlayer && !pillagedDeterminer.IsLocationPillaged(card);
        }
    }
}
