/*
 * Defines a goal that counts every Unit card in play owned by the player and compares that count
 * with a target number of units. The count feeds the goal text, the progress band and the
 * completion check. It is recomputed from the state on every call, with IZoneService resolved from
 * the provider each time.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis.Dependency;
using System;
using System.Collections.Immutable;
using Telmetra.Thronedream.Model.Zones;

namespace Telmetra.Thronedream.Model.Acts.Goals
{
    /// <summary>
    /// Raise an army in the field.
    /// </summary>
    internal class RaiseArmyActGoal : IActGoal, IActGoalWithDependency
    {
        public double ThreatValueIncreaseMultiplier { get; private set; }
        public int CompletionThreatTurnsDelta { get; private set; }
        /// <summary>
        /// The applier sets this target from the act's tuning, or from the separate win-constraint
        /// value when that option is requested.
        /// </summary>
        public int NumUnitsGoal { get; private set; }

        public RaiseArmyActGoal(double threatValueIncreaseMultiplier, int completionThreatTurnsDelta, int numUnitsGoal)
        {
            ThreatValueIncreaseMultiplier = threatValueIncreaseMultiplier;
            CompletionThreatTurnsDelta = completionThreatTurnsDelta;
            NumUnitsGoal = numUnitsGoal;
        }

        public string GetText(IServiceProvider serviceProvider, GameState state)
        {
            int numUnits = CountNumPlayerUnits(serviceProvider, state);
            return $"Control <b>{NumUnitsGoal}</b> Units ({numUnits}/{NumUnitsGoal})";
        }

        public string? GetClarificationText(IServiceProvider serviceProvider, GameState state)
        {
            return default;
        }

        /// <summary>
        /// Example: in act 3 with a target of 14, a count of 13 or more returns InDanger, a count
        /// of 10 to 12 returns InProgress (14 - 1 - 3 = 10), and anything lower returns
        /// InBeginning. With a target of 12, the thresholds become 11 and 8.
        /// </summary>
        public ActProgress GetActProgress(IServiceProvider serviceProvider, GameState state)
        {
            int numUnits = CountNumPlayerUnits(serviceProvider, state);
            if (numUnits >= NumUnitsGoal - 1)
            {
                return ActProgress.InDanger;
            }
            else if (numUnits >= NumUnitsGoal - 1 - state.Act.NumAct)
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
            // A count above the target also counts as met.
            return CountNumPlayerUnits(serviceProvider, state) >= NumUnitsGoal;
        }

        public bool IsRelevantCardType(CardType cardType)
        {
            return cardType == CardType.Unit;
        }

        /// <summary>
        /// Unlike the location goal, no filter is applied here: the count is simply the number of
        /// the player's in-play units.
        /// </summary>
        private static int CountNumPlayerUnits(IServiceProvider serviceProvider, GameState state)
        {
            IZoneService zoneService = serviceProvider.GetRequiredService<IZoneService>();
            return zoneService.GetCards(state, CardType.Unit, CardZone.InPlay, CardOwnershipQuery.Player).Length;
        }
    }
}
