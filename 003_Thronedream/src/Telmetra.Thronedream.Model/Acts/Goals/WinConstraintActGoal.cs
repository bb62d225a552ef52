/*
 * Wraps another act goal and adds a condition: the player must control at least NumLocationsGoal
 * unpillaged locations. Text, progress and completion each combine the wrapped goal's result with
 * a fresh count of the player's unpillaged location cards. The threat multiplier comes from the
 * wrapped goal, while the completion turns delta is fixed at 0.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis.Dependency;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Zones;
using System;

namespace Telmetra.Thronedream.Model.Acts.Goals
{
    internal class WithWinConstraintActGoal : IActGoal, IDefeatUnitActGoal, IActGoalWithDependency
    {
        /// <summary>
        /// Both fields are marked for JSON serialization even though they are private, while the
        /// computed properties below are excluded.
        /// </summary>
        [JsonProperty]
        private readonly IActGoal MainGoal;
        [JsonProperty]
        private readonly int NumLocationsGoal;

        [JsonIgnore]
        public double ThreatValueIncreaseMultiplier => this.MainGoal.ThreatValueIncreaseMultiplier;

        [JsonIgnore]
        public int CompletionThreatTurnsDelta => 0;

        /// <summary>
        /// Forwards the wrapped goal's unit card ID when that goal is a defeat-unit goal, and
        /// returns -1 otherwise.
        /// </summary>
        [JsonIgnore]
        public int UnitCardID => (this.MainGoal as IDefeatUnitActGoal)?.UnitCardID ?? -1;

        public WithWinConstraintActGoal(IActGoal mainGoal, int numLocationsGoal)
        {
            this.MainGoal = mainGoal ?? throw new ArgumentNullException(nameof(mainGoal));
            this.NumLocationsGoal = numLocationsGoal;
        }

        public string GetText(IServiceProvider serviceProvider, Telmetra.Thronedream.Model.GameState state)
        {
            var num = WithWinConstraintActGoal.CountNumLocations(serviceProvider, state);
            // The wrapped goal's text comes first, then a newline, then for example "Control
            // <b>3</b> Unpillaged Locations (1/3)" when one of three locations is counted.
            return $"{this.MainGoal.GetText(serviceProvider, state)}\nControl <b>{this.NumLocationsGoal}</b> Unpillaged Locations ({num}/{this.NumLocationsGoal})";
        }

        public string GetClarificationText(IServiceProvider serviceProvider, GameState state)
        {
            return null;
        }

        public ActProgress GetActProgress(IServiceProvider serviceProvider, Telmetra.Thronedream.Model.GameState state)
        {
            var actProgress = this.MainGoal.GetActProgress(serviceProvider, state);
            // Reaching the location count on its own lifts NotStarted to Started, so progress
            // shows before the main goal begins; every other progress value passes through
            // unchanged.
            if (WithWinConstraintActGoal.CountNumLocations(serviceProvider, state) >= this.NumLocationsGoal)
            {
                if (actProgress == ActProgress.NotStarted)
                {
                    return ActProgress.Started;
                }
            }

            return actProgress;
        }

        public bool IsGoalConditionMet(IServiceProvider serviceProvider, Telmetra.Thronedream.Model.GameState state)
        {
            // Both conditions must hold. The location count is checked first, so the wrapped goal
            // is asked only when enough locations are held.
            return WithWinConstraintActGoal.CountNumLocations(serviceProvider, state) >= this.NumLocationsGoal && this.MainGoal.IsGoalConditionMet(serviceProvider, state);
        }

        public bool IsRelevantCardType(CardType cardType)
        {
            // Returns false when the wrapped goal does not implement IActGoalWithDependency.
            return this.MainGoal is IActGoalWithDependency actGoalWithDependency && actGoalWithDependency.IsRelevantCardType(cardType);
        }

        private static int CountNumLocations(IServiceProvider serviceProvider, GameState state)
        {
            var zoneService = serviceProvider.GetRequiredService<IZoneService>();
            var locationPillagedDeterminer = serviceProvider.GetRequiredService<ILocationPillagedDeterminer>();

            // Counts the player's own location cards in PlayerLocations and skips those the
            // determiner reports as pillaged; an empty zone gives 0.
            var locations = zoneService.GetCards(state, CardType.Location, CardZone.PlayerLocations, CardOwnershipQuery.Player);
            int numLocations = 0;
            for (int i = 0; i < locations.Length; ++i)
            {
                var location = locations[i];
                var isPillaged = locationPillagedDeterminer.IsLocationPillaged(location);
                if (!isPillaged)
                {
                    ++numLocations;
                }
            }

            return numLocations;
        }
    }
}
