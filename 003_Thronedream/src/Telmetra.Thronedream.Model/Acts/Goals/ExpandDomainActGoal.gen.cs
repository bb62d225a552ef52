/*
 * Defines a goal that counts the player's in-play Location cards that the pillage determiner does
 * not report as pillaged. The goal compares that count with a fixed target. The same count drives
 * the goal text, the progress band and the completion check. The count is recomputed from the
 * current state on every call and resolves its services from the provider each time, so nothing is
 * cached between calls.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis.Dependency;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Zones;
using System;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Acts.Goals
{
    /// <summary>
    /// Expand the domain by controlling a number of locations.
    /// </summary>
    internal class ExpandDomainActGoal : IActGoal, IActGoalWithDependency
    {
        /// <summary>
        /// These three values are set only by the constructor, which the applier calls with the
        /// current act's tuning.
        /// </summary>
        public double ThreatValueIncreaseMultiplier { get; private set; }
        public int CompletionThreatTurnsDelta { get; private set; }
        public int NumLocationsGoal { get; private set; }

        public ExpandDomainActGoal(double threatValueIncreaseMultiplier, int completionThreatTurnsDelta, int numLocationsGoal)
        {
            ThreatValueIncreaseMultiplier = threatValueIncreaseMultiplier;
            CompletionThreatTurnsDelta = completionThreatTurnsDelta;
            NumLocationsGoal = numLocationsGoal;
        }

        public string GetText(IServiceProvider serviceProvider, GameState state)
        {
            int numLocations = CountNumLocations(serviceProvider, state);
            // For example, with a target of 8 and 5 unpillaged locations, the text ends in
            // "(5/8)".
            return $"Control <b>{NumLocationsGoal}</b> Unpillaged Locations ({numLocations}/{NumLocationsGoal})";
        }

        public string? GetClarificationText(IServiceProvider serviceProvider, GameState state)
        {
            return default;
        }

        /// <summary>
        /// The bands widen with the act number. For a target of 8 in act 2: a count of 7 or more
        /// returns InDanger, a count of 5 or 6 returns InProgress (8 - 1 - 2 = 5), and anything
        /// below 5 returns InBeginning.
        /// </summary>
        public ActProgress GetActProgress(IServiceProvider serviceProvider, GameState state)
        {
            int numLocations = CountNumLocations(serviceProvider, state);
            if (numLocations >= NumLocationsGoal - 1)
            {
                return ActProgress.InDanger;
            }
            else if (numLocations >= NumLocationsGoal - 1 - state.Act.NumAct)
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
            int numLocations = CountNumLocations(serviceProvider, state);
            // The result is evaluated against the live state, so losing or pillaging locations can
            // make it false again.
            return numLocations >= NumLocationsGoal;
        }

        public bool IsRelevantCardType(CardType cardType)
        {
            // Only Location cards can change this goal's count.
            return cardType == CardType.Location;
        }

        /// <summary>
        /// Filters the player's in-play locations one by one and counts those not reported as
        /// pillaged, so pillaged locations never contribute.
        /// </summary>
        private static int CountNumLocations(IServiceProvider serviceProvider, GameState state)
        {
            IZoneService zoneService = serviceProvider.GetRequiredService<IZoneService>();
            ILocationPillagedDeterminer pillagedDeterminer = serviceProvider.GetRequiredService<ILocationPillagedDeterminer>();
            ImmutableArray<Cards.Card> locations = zoneService.GetCards(state, CardType.Location, CardZone.InPlay, CardOwnershipQuery.Player);
            int numUnpillagedLocations = 0;
            for (int i = 0; i < locations.Length; i++)
            {
                Cards.Card location = locations[i];
                if (!pillagedDeterminer.IsLocationPillaged(location))
                {
                    numUnpillagedLocations++;
                }
            }
            return numUnpillagedLocations;
        }
    }
}
