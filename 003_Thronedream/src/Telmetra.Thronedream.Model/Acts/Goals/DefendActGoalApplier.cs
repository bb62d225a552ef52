/*
 * Creates Defend act goals in two steps. SynthesizeCore chooses which player location to defend
 * and returns only its card ID. ApplyGoalUnenriched turns that core into a DefendActGoal for the
 * current act and passes it to the base class's AddGoalToState. The threat multiplier and
 * completion delta come from per-act tuning objects injected through the constructor and kept in
 * arrays indexed by act number. The nested classes give each act's value its own injectable type,
 * with its settings declared in an attribute.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.ActGoals;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Telmetra.Thronedream.Model.Acts.Goals
{
    internal class DefendActGoalApplier : ActGoalApplierBase<DefendActGoalCore>
    {
        private readonly IZoneService ZoneService;
        private readonly ILocationService LocationService;
        /// <summary>
        /// The index equals the act number: slot 0 holds null and slots 1 to 3 hold acts 1 to 3,
        /// for both arrays.
        /// </summary>
        private readonly ImmutableArray<ActGoalThreatIncreaseModifierConsoleVar<DefendActGoal>> ThreatIncreaseModifiers;
        private readonly ImmutableArray<ActGoalCompletionThreatDeltaConsoleVar<DefendActGoal>> CompletionThreatDeltas;

        /// <summary>
        /// The single goal identifier this applier handles.
        /// </summary>
        public override IReadOnlyList<string> ActGoalIdentifiers { get; } = ImmutableArray.Create("DEFEND");

        public DefendActGoalApplier(
            IServiceProvider serviceProvider,
            IZoneService zoneService,
            ILocationService locationService,

            ThreatIncreaseModifierAct1 act1Modifier,
            ThreatIncreaseModifierAct2 act2Modifier,
            ThreatIncreaseModifierAct3 act3Modifier,

            CompletionThreatDeltaAct1 completionThreatDeltaAct1,
            CompletionThreatDeltaAct2 completionThreatDeltaAct2,
            CompletionThreatDeltaAct3 completionThreatDeltaAct3
            ) : base(serviceProvider)
        {
            ZoneService = zoneService ?? throw new ArgumentNullException(nameof(zoneService));
            LocationService = locationService ?? throw new ArgumentNullException(nameof(locationService));

            this.ThreatIncreaseModifiers = ImmutableArray.Create<ActGoalThreatIncreaseModifierConsoleVar<DefendActGoal>>(
                null!, // position 0 left unused, 1st act is 1
                act1Modifier,
                act2Modifier,
                act3Modifier
                );

            this.CompletionThreatDeltas = ImmutableArray.Create<ActGoalCompletionThreatDeltaConsoleVar<DefendActGoal>>(
                null!, // position 0 left unused, 1st act is 1
                completionThreatDeltaAct1,
                completionThreatDeltaAct2,
                completionThreatDeltaAct3
                );
        }

        public override DefendActGoalCore SynthesizeCore(GameState state, string actGoalIdentifier)
        {
            // The home location, or failing that the first location the player holds.
            var locations = ZoneService.GetCards(state, CardType.Location, CardZone.Board, CardOwnershipQuery.Player);
            // With no player-held location on the board, First throws InvalidOperationException.
            // With several home locations, the earliest in the order ZoneService returns is
            // chosen.
            var location = locations.FirstOrDefault(l => LocationService.IsHomeLocation(l)) ?? locations.First();
            // Only the ID is stored, so the goal later looks the card up by ID instead of keeping
            // this snapshot.
            return new DefendActGoalCore(location.ID);
        }

        public override GameState ApplyGoalUnenriched(GameState state, DefendActGoalCore actGoalCore, bool withWinConstraint)
        {
            // NumAct must be 1 to 3. Act 0 reads the null slot and fails on .Multiplier, and act 4
            // or higher is past the end of both arrays. For act 2 the goal gets
            // ThreatIncreaseModifiers[2].Multiplier and CompletionThreatDeltas[2].Value.
            int numAct = state.Act.NumAct;
            var actGoal = new DefendActGoal(
                this.ThreatIncreaseModifiers[numAct].Multiplier,
                this.CompletionThreatDeltas[numAct].Value,
                actGoalCore.LocationCardID);
            return AddGoalToState(state, actGoal, withWinConstraint);
        }

        /// <summary>
        /// Each act's tuning is a separate empty subclass so the constructor can receive three
        /// distinct instances. The attribute supplies their settings, and its second argument
        /// matches the act in the class name.
        /// </summary>
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 1, null)]
        public class ThreatIncreaseModifierAct1 : ActGoalThreatIncreaseModifierConsoleVar<DefendActGoal> { }
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 2, null)]
        public class ThreatIncreaseModifierAct2 : ActGoalThreatIncreaseModifierConsoleVar<DefendActGoal> { }
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 3, null)]
        public class ThreatIncreaseModifierAct3 : ActGoalThreatIncreaseModifierConsoleVar<DefendActGoal> { }

        /// <summary>
        /// Same pattern for the completion delta, declared with 0 for each act.
        /// </summary>
        [ActGoalCompletionThreatDeltaByAct(0, 1, null)]
        public class CompletionThreatDeltaAct1 : ActGoalCompletionThreatDeltaConsoleVar<DefendActGoal> { }
        [ActGoalCompletionThreatDeltaByAct(0, 2, null)]
        public class CompletionThreatDeltaAct2 : ActGoalCompletionThreatDeltaConsoleVar<DefendActGoal> { }
        [ActGoalCompletionThreatDeltaByAct(0, 3, null)]
        public class CompletionThreatDeltaAct3 : ActGoalCompletionThreatDeltaConsoleVar<DefendActGoal> { }
    }
}
