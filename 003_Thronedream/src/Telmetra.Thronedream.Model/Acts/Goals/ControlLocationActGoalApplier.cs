/*
 * Sets up the act goal of taking control of a threat-held location. SynthesizeCore chooses the
 * target from the current board, or records -1 when there is none. ApplyGoalUnenriched turns that
 * core into a ControlLocationActGoal, first creating and placing a new location when the core
 * holds -1. It then adds the goal to the state through the base class. The goal's threat increase
 * multiplier and completion delta come from per-act console variables, indexed by the act number.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.ActGoals;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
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
    internal class ControlLocationActGoalApplier : ActGoalApplierBase<ControlLocationActGoalCore>
    {
        private readonly IZoneService ZoneService;
        private readonly IBoardService BoardService;
        private readonly IZoneChangingService ZoneChangingService;
        /// <summary>
        /// Indexed by act number, so entry 0 is a null placeholder and acts 1 to 3 read entries 1
        /// to 3.
        /// </summary>
        private readonly ImmutableArray<ActGoalThreatIncreaseModifierConsoleVar<ControlLocationActGoal>> ThreatIncreaseModifiers;
        private readonly ImmutableArray<ActGoalCompletionThreatDeltaConsoleVar<ControlLocationActGoal>> CompletionThreatDeltas;

        /// <summary>
        /// The one identifier this applier handles.
        /// </summary>
        public override IReadOnlyList<string> ActGoalIdentifiers { get; } = ImmutableArray.Create("CONTROL_LOCATION");

        public ControlLocationActGoalApplier(
            IServiceProvider serviceProvider,
            IZoneService zoneService,
            IBoardService boardService,
            IZoneChangingService zoneChangingService,

            ThreatIncreaseModifierAct1 act1Modifier,
            ThreatIncreaseModifierAct2 act2Modifier,
            ThreatIncreaseModifierAct3 act3Modifier,

            CompletionThreatDeltaAct1 completionThreatDeltaAct1,
            CompletionThreatDeltaAct2 completionThreatDeltaAct2,
            CompletionThreatDeltaAct3 completionThreatDeltaAct3
            ) : base(serviceProvider)
        {
            // A missing service fails construction at once, rather than at first use.
            ZoneService = zoneService ?? throw new ArgumentNullException(nameof(zoneService));
            BoardService = boardService ?? throw new ArgumentNullException(nameof(boardService));
            ZoneChangingService = zoneChangingService ?? throw new ArgumentNullException(nameof(zoneChangingService));

            // An act number of 0 would read the null entry and fail on Multiplier, and one above 3
            // is out of range, so NumAct must be 1 to 3.
            this.ThreatIncreaseModifiers = ImmutableArray.Create<ActGoalThreatIncreaseModifierConsoleVar<ControlLocationActGoal>>(
                null!, // position 0 left unused, 1st act is 1
                act1Modifier,
                act2Modifier,
                act3Modifier
                );

            this.CompletionThreatDeltas = ImmutableArray.Create<ActGoalCompletionThreatDeltaConsoleVar<ControlLocationActGoal>>(
                null!, // position 0 left unused, 1st act is 1
                completionThreatDeltaAct1,
                completionThreatDeltaAct2,
                completionThreatDeltaAct3
                );
        }

        /// <summary>
        /// The target is chosen once, from the state at synthesis time, and the core stores only
        /// its card ID.
        /// </summary>
        public override ControlLocationActGoalCore SynthesizeCore(GameState state, string actGoalIdentifier)
        {
            // The threat-held location nearest to the player's domain; with none, a new one is placed when the goal is applied.
            var locations = ZoneService.GetCards(state, CardType.Location, CardZone.Board, CardOwnershipQuery.Threat);
            if (locations.Length == 0)
            {
                return new ControlLocationActGoalCore(-1);
            }
            // MinBy keeps the first of equally near locations. For path lengths 3, 1, 1 it picks
            // the second location.
            var nearest = locations.MinBy(l => BoardService.GetShortestPathToPlayerOwnedLocationLength(state, l.BoardPosition));
            return new ControlLocationActGoalCore(nearest.ID);
        }

        /// <summary>
        /// Returns a new state; if a location had to be created, that state also holds the new
        /// card.
        /// </summary>
        public override GameState ApplyGoalUnenriched(GameState state, ControlLocationActGoalCore actGoalCore, bool withWinConstraint)
        {
            int numAct = state.Act.NumAct;
            int locationCardID = actGoalCore.LocationCardID;
            // First throws if the player owns no location, or if every cell next to the player's
            // locations already has a location card. A cell listed twice by SelectMany does no
            // harm.
            if (locationCardID == -1)
            {
                // A threat-held location on the first free cell beside the player's domain, open on every side.
                var position = ZoneService.GetCards(state, CardType.Location, CardZone.Board, CardOwnershipQuery.Player)
                    .SelectMany(l => BoardService.GetAdjacentPositions(state, l.BoardPosition))
                    .First(p => BoardService.GetLocationCard(state, p) == null);
                // The card is built with ID -1 and named Goal before it is placed.
                var card = new Card(-1, CardSource.Act, CardType.Location, false, ResourceAmount.Free, ImmutableArray<IEffect>.Empty,
                    accessDirection: AccessDirectionFlags.North | AccessDirectionFlags.East | AccessDirectionFlags.South | AccessDirectionFlags.West)
                    .WithName("Goal");
                (state, card) = ZoneChangingService.MoveCardToBoardAtPosition(state, card, position);
                // The real ID is read from the card that MoveCardToBoardAtPosition returns, not
                // from the -1 it was built with.
                locationCardID = card.ID;
            }
            // In act 2, for example, the goal takes act2Modifier's Multiplier and
            // completionThreatDeltaAct2's Value.
            var actGoal = new ControlLocationActGoal(
                this.ThreatIncreaseModifiers[numAct].Multiplier,
                this.CompletionThreatDeltas[numAct].Value,
                locationCardID);
            // withWinConstraint is passed through unchanged to the base class.
            return AddGoalToState(state, actGoal, withWinConstraint);
        }

        /// <summary>
        /// There is one console-variable class per act so each act's multiplier can be set on its
        /// own. Each attribute carries 1.0 and the act number in its name.
        /// </summary>
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 1, null)]
        public class ThreatIncreaseModifierAct1 : ActGoalThreatIncreaseModifierConsoleVar<ControlLocationActGoal> { }
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 2, null)]
        public class ThreatIncreaseModifierAct2 : ActGoalThreatIncreaseModifierConsoleVar<ControlLocationActGoal> { }
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 3, null)]
        public class ThreatIncreaseModifierAct3 : ActGoalThreatIncreaseModifierConsoleVar<ControlLocationActGoal> { }

        /// <summary>
        /// Completion threat deltas follow the same per-act pattern, each attribute carrying 0 and
        /// its act number.
        /// </summary>
        [ActGoalCompletionThreatDeltaByAct(0, 1, null)]
        public class CompletionThreatDeltaAct1 : ActGoalCompletionThreatDeltaConsoleVar<ControlLocationActGoal> { }
        [ActGoalCompletionThreatDeltaByAct(0, 2, null)]
        public class CompletionThreatDeltaAct2 : ActGoalCompletionThreatDeltaConsoleVar<ControlLocationActGoal> { }
        [ActGoalCompletionThreatDeltaByAct(0, 3, null)]
        public class CompletionThreatDeltaAct3 : ActGoalCompletionThreatDeltaConsoleVar<ControlLocationActGoal> { }
    }
}
