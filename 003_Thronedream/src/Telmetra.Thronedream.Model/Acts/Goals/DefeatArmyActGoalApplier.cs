/*
 * Sets up the act goal of defeating the threat's army. SynthesizeCore picks the threat's strongest
 * unit on the board, or records -1 when the threat has none. ApplyGoalUnenriched turns the core
 * into a DefeatArmyActGoal. When the core holds -1, it first creates a new unit sized from the
 * threat value range and places it on a free cell beside the player's locations. It then adds the
 * goal to the state through the base class. Per-act console variables, indexed by act number,
 * supply the goal's threat multiplier and completion delta.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.ActGoals;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Units.Effects;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Telmetra.Thronedream.Model.Acts.Goals
{
    internal class DefeatArmyActGoalApplier : ActGoalApplierBase<DefeatArmyActGoalCore>
    {
        private readonly IZoneService ZoneService;
        private readonly IUnitService UnitService;
        private readonly IBoardService BoardService;
        private readonly IZoneChangingService ZoneChangingService;
        private readonly IThreatService ThreatService;
        private readonly ImmutableArray<ActGoalThreatIncreaseModifierConsoleVar<DefeatArmyActGoal>> ThreatIncreaseModifiers;
        /// <summary>
        /// Like ThreatIncreaseModifiers, this is indexed by act number, with a null placeholder at
        /// entry 0.
        /// </summary>
        private readonly ImmutableArray<ActGoalCompletionThreatDeltaConsoleVar<DefeatArmyActGoal>> CompletionThreatDeltas;

        /// <summary>
        /// The one identifier this applier handles.
        /// </summary>
        public override IReadOnlyList<string> ActGoalIdentifiers { get; } = ImmutableArray.Create("DEFEAT_ARMY");

        public DefeatArmyActGoalApplier(
            IServiceProvider serviceProvider,
            IZoneService zoneService,
            IUnitService unitService,
            IBoardService boardService,
            IZoneChangingService zoneChangingService,
            IThreatService threatService,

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
            UnitService = unitService ?? throw new ArgumentNullException(nameof(unitService));
            BoardService = boardService ?? throw new ArgumentNullException(nameof(boardService));
            ZoneChangingService = zoneChangingService ?? throw new ArgumentNullException(nameof(zoneChangingService));
            ThreatService = threatService ?? throw new ArgumentNullException(nameof(threatService));

            // Entry 0 is a null placeholder, so NumAct must be 1 to 3. Act 0 would fail on the
            // null entry, and act 4 is out of range.
            this.ThreatIncreaseModifiers = ImmutableArray.Create<ActGoalThreatIncreaseModifierConsoleVar<DefeatArmyActGoal>>(
                null!, // position 0 left unused, 1st act is 1
                act1Modifier,
                act2Modifier,
                act3Modifier
                );

            this.CompletionThreatDeltas = ImmutableArray.Create<ActGoalCompletionThreatDeltaConsoleVar<DefeatArmyActGoal>>(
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
        public override DefeatArmyActGoalCore SynthesizeCore(GameState state, string actGoalIdentifier)
        {
            // The strongest threat unit leads the army; with none in play, a new one is placed when the goal is applied.
            var units = ZoneService.GetCards(state, CardType.Unit, CardZone.Board, CardOwnershipQuery.Threat);
            if (units.Length == 0)
            {
                return new DefeatArmyActGoalCore(-1);
            }
            // MaxBy keeps the first of equally strong units. For effective strengths 4, 6, 6 it
            // picks the second unit.
            return new DefeatArmyActGoalCore(units.MaxBy(u => UnitService.CalculateEffectiveStrength(u)).ID);
        }

        /// <summary>
        /// Returns a new state; if a unit had to be created, that state also holds the new card.
        /// </summary>
        public override GameState ApplyGoalUnenriched(GameState state, DefeatArmyActGoalCore actGoalCore, bool withWinConstraint)
        {
            int numAct = state.Act.NumAct;
            int unitCardID = actGoalCore.UnitCardID;
            // Unlike the location goal, the new unit needs a cell with no cards at all. First
            // throws if the player owns no location, or if every cell next to the player's
            // locations is occupied.
            if (unitCardID == -1)
            {
                // A threat unit as strong as the strongest the threat can cast at its next turn, immobile until attacked, on the first
                // free cell beside the player's domain.
                var position = ZoneService.GetCards(state, CardType.Location, CardZone.Board, CardOwnershipQuery.Player)
                    .SelectMany(l => BoardService.GetAdjacentPositions(state, l.BoardPosition))
                    .First(p => BoardService.GetCardsAt(state, p).IsEmpty);
                // The start-of-turn increase is applied only to read the threat value range from
                // its result, and that result is not kept. The range's minimum is negated and
                // turned into a strength, so a min of -8 becomes CalculateStrength(8). Math.Round
                // rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
                var strength = (int)Math.Round(UnitService.CalculateStrength(-ThreatService.GetThreatValueRange(ThreatService.StartOfTurnThreatValueIncrease(state)).min));
                // The unit is built with ID -1, one unit and an UnitImmobileUntilAttackedEffect,
                // and named Army.
                var card = new Card(-1, CardSource.Act, CardType.Unit, false, ResourceAmount.Free,
                    ImmutableArray.Create<IEffect>(new UnitImmobileUntilAttackedEffect()), strength: strength, numUnits: 1)
                    .WithName("Army");
                (state, card) = ZoneChangingService.MoveCardToBoardAtPosition(state, card, position);
                // The real ID is read from the card returned on placement, not from the -1 it was
                // built with.
                unitCardID = card.ID;
            }
            // In act 3, for example, the goal takes act3Modifier's Multiplier and
            // completionThreatDeltaAct3's Value.
            var actGoal = new DefeatArmyActGoal(
                this.ThreatIncreaseModifiers[numAct].Multiplier,
                this.CompletionThreatDeltas[numAct].Value,
                unitCardID);
            // withWinConstraint is passed through unchanged to the base class.
            return AddGoalToState(state, actGoal, withWinConstraint);
        }

        /// <summary>
        /// There is one console-variable class per act so each act's multiplier can be set on its
        /// own. Each attribute carries 1.0 and the act number in its name.
        /// </summary>
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 1, null)]
        public class ThreatIncreaseModifierAct1 : ActGoalThreatIncreaseModifierConsoleVar<DefeatArmyActGoal> { }
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 2, null)]
        public class ThreatIncreaseModifierAct2 : ActGoalThreatIncreaseModifierConsoleVar<DefeatArmyActGoal> { }
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 3, null)]
        public class ThreatIncreaseModifierAct3 : ActGoalThreatIncreaseModifierConsoleVar<DefeatArmyActGoal> { }

        /// <summary>
        /// Completion threat deltas follow the same per-act pattern, each attribute carrying 0 and
        /// its act number.
        /// </summary>
        [ActGoalCompletionThreatDeltaByAct(0, 1, null)]
        public class CompletionThreatDeltaAct1 : ActGoalCompletionThreatDeltaConsoleVar<DefeatArmyActGoal> { }
        [ActGoalCompletionThreatDeltaByAct(0, 2, null)]
        public class CompletionThreatDeltaAct2 : ActGoalCompletionThreatDeltaConsoleVar<DefeatArmyActGoal> { }
        [ActGoalCompletionThreatDeltaByAct(0, 3, null)]
        public class CompletionThreatDeltaAct3 : ActGoalCompletionThreatDeltaConsoleVar<DefeatArmyActGoal> { }
    }
}
