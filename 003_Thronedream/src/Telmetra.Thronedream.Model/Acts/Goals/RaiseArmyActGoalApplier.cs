/*
 * Builds the "RAISE_ARMY" act goal for the current act. The threat multiplier and completion delta
 * come from arrays indexed by act number, as in the location goal. The unit target instead comes
 * from a structure built by the base class's CreateParameterByActAndWinConstraint. This lets a
 * win-constraint request replace the per-act target with its own value. ApplyGoalUnenriched
 * assembles a RaiseArmyActGoal from these values and passes it to AddGoalToState.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.ActGoals;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.Model.Zones;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Acts.Goals
{
    internal class RaiseArmyActGoalApplier : ActGoalApplierBase<RaiseArmyActGoalCore>
    {
        private readonly IZoneService ZoneService;
        private readonly ImmutableArray<ActGoalThreatIncreaseModifierConsoleVar<RaiseArmyActGoal>> ThreatIncreaseModifiers;
        private readonly ImmutableArray<ActGoalCompletionThreatDeltaConsoleVar<RaiseArmyActGoal>> CompletionThreatDeltas;
        /// <summary>
        /// The per-act values in this structure are read with a zero-based index (act - 1). This
        /// differs from the two arrays above, which are read with the act number itself.
        /// </summary>
        private readonly ParameterByActAndWinConstraint NumUnitsParameterByActAndWinConstraint;

        public override IReadOnlyList<string> ActGoalIdentifiers { get; } = ImmutableArray.Create("RAISE_ARMY");

        public RaiseArmyActGoalApplier(
            IServiceProvider serviceProvider,
            IZoneService zoneService,

            ThreatIncreaseModifierAct1 act1Modifier,
            ThreatIncreaseModifierAct2 act2Modifier,
            ThreatIncreaseModifierAct3 act3Modifier,

            CompletionThreatDeltaAct1 completionThreatDeltaAct1,
            CompletionThreatDeltaAct2 completionThreatDeltaAct2,
            CompletionThreatDeltaAct3 completionThreatDeltaAct3,

            NumUnitsParamAct1 numUnitsParam1,
            NumUnitsParamAct2 numUnitsParam2,
            NumUnitsParamAct3 numUnitsParam3,
            NumUnitsParamAct3WithWinConstraint numUnitsParamAct3WithWinConstraint
            ) : base(serviceProvider)
        {
            ZoneService = zoneService ?? throw new ArgumentNullException(nameof(zoneService));

            // Slot 0 is null so that the array can be indexed by state.Act.NumAct. An act of 0
            // throws on member access, and an act above 3 throws IndexOutOfRangeException.
            this.ThreatIncreaseModifiers = ImmutableArray.Create<ActGoalThreatIncreaseModifierConsoleVar<RaiseArmyActGoal>>(
                null!, // position 0 left unused, 1st act is 1
                act1Modifier,
                act2Modifier,
                act3Modifier
                );

            this.CompletionThreatDeltas = ImmutableArray.Create<ActGoalCompletionThreatDeltaConsoleVar<RaiseArmyActGoal>>(
                null!, // position 0 left unused, 1st act is 1
                completionThreatDeltaAct1,
                completionThreatDeltaAct2,
                completionThreatDeltaAct3
                );

            // The four unit parameters are handed over in order: acts 1 to 3, then the
            // win-constraint value.
            NumUnitsParameterByActAndWinConstraint = CreateParameterByActAndWinConstraint(
                numUnitsParam1,
                numUnitsParam2,
                numUnitsParam3,
                numUnitsParamAct3WithWinConstraint);
        }

        public override RaiseArmyActGoalCore SynthesizeCore(GameState state, string actGoalIdentifier)
        {
            return new RaiseArmyActGoalCore();
        }

        public override GameState ApplyGoalUnenriched(GameState state, RaiseArmyActGoalCore actGoalCore, bool withWinConstraint)
        {
            int numAct = state.Act.NumAct;
            // When withWinConstraint is true, the win-constraint value is used whatever the act
            // number is. Otherwise act 1 reads ValuesByAct[0], act 3 reads ValuesByAct[2], and an
            // act of 0 reads index -1 and throws.
            var numUnitsParam = withWinConstraint
                ? NumUnitsParameterByActAndWinConstraint.LastActWithWinConstraint
                : NumUnitsParameterByActAndWinConstraint.ValuesByAct[numAct - 1];
            var actGoal = new RaiseArmyActGoal(
                this.ThreatIncreaseModifiers[numAct].Multiplier,
                this.CompletionThreatDeltas[numAct].Value,
                (int)numUnitsParam.Value);
            return AddGoalToState(state, actGoal, withWinConstraint);
        }

        /// <summary>
        /// Returns the number of player-owned units in play, using the same query as the goal's own
        /// counter.
        /// </summary>
        private int CountNumPlayerUnits(GameState state)
        {
            return ZoneService.GetCards(state, CardType.Unit, CardZone.InPlay, CardOwnershipQuery.Player).Length;
        }

        /// <summary>
        /// Default threat-increase multiplier is 1.0 in each act.
        /// </summary>
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 1, null)]
        public class ThreatIncreaseModifierAct1 : ActGoalThreatIncreaseModifierConsoleVar<RaiseArmyActGoal> { }
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 2, null)]
        public class ThreatIncreaseModifierAct2 : ActGoalThreatIncreaseModifierConsoleVar<RaiseArmyActGoal> { }
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 3, null)]
        public class ThreatIncreaseModifierAct3 : ActGoalThreatIncreaseModifierConsoleVar<RaiseArmyActGoal> { }

        /// <summary>
        /// Default completion threat delta is 0 in each act.
        /// </summary>
        [ActGoalCompletionThreatDeltaByAct(0, 1, null)]
        public class CompletionThreatDeltaAct1 : ActGoalCompletionThreatDeltaConsoleVar<RaiseArmyActGoal> { }
        [ActGoalCompletionThreatDeltaByAct(0, 2, null)]
        public class CompletionThreatDeltaAct2 : ActGoalCompletionThreatDeltaConsoleVar<RaiseArmyActGoal> { }
        [ActGoalCompletionThreatDeltaByAct(0, 3, null)]
        public class CompletionThreatDeltaAct3 : ActGoalCompletionThreatDeltaConsoleVar<RaiseArmyActGoal> { }

        /// <summary>
        /// Default unit targets are 4, 8 and 14 for acts 1 to 3.
        /// </summary>
        [ActGoalParamByAct(4f, 1, null, null)]
        public class NumUnitsParamAct1 : ActGoalParamsConsoleVar<RaiseArmyActGoal> { }
        [ActGoalParamByAct(8f, 2, null, null)]
        public class NumUnitsParamAct2 : ActGoalParamsConsoleVar<RaiseArmyActGoal> { }
        [ActGoalParamByAct(14f, 3, null, null)]
        public class NumUnitsParamAct3 : ActGoalParamsConsoleVar<RaiseArmyActGoal> { }
        /// <summary>
        /// With the attribute defaults, act 3 asks for 12 units instead of 14 when the win
        /// constraint applies.
        /// </summary>
        [ActGoalParamByAct(12f, 3, "WithWinConstraint", null)]
        public class NumUnitsParamAct3WithWinConstraint : ActGoalParamsConsoleVar<RaiseArmyActGoal> { }
    }
}
