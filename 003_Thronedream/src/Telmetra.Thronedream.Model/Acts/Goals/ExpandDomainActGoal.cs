/*
 * Builds the "EXPAND_DOMAIN" act goal from tuned values for the current act. Each tuning value is
 * a console-variable class nested at the bottom of the file, with its default given by an
 * attribute. The constructor receives one instance per act and stores them in arrays indexed by
 * act number. ApplyGoalUnenriched reads the act number from the game state, picks that act's
 * threat multiplier, completion threat delta and location target, and hands the resulting
 * ExpandDomainActGoal to the base class's AddGoalToState.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.ActGoals;
using Telmetra.Thronedream.Model.Zones;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Acts.Goals
{
    internal class ExpandDomainActGoalApplier : ActGoalApplierBase<ExpandDomainActGoalCore>
    {
        private readonly IZoneService ZoneService;
        private readonly ImmutableArray<ActGoalThreatIncreaseModifierConsoleVar<ExpandDomainActGoal>> ThreatIncreaseModifiers;
        private readonly ImmutableArray<ActGoalCompletionThreatDeltaConsoleVar<ExpandDomainActGoal>> CompletionThreatDeltas;
        private readonly ImmutableArray<ActGoalParamsConsoleVar<ExpandDomainActGoal>> NumLocationsParams;

        public override IReadOnlyList<string> ActGoalIdentifiers { get; } = ImmutableArray.Create("EXPAND_DOMAIN");

        public ExpandDomainActGoalApplier(
            IServiceProvider serviceProvider,
            IZoneService zoneService,

            ThreatIncreaseModifierAct1 act1Modifier,
            ThreatIncreaseModifierAct2 act2Modifier,
            ThreatIncreaseModifierAct3 act3Modifier,

            CompletionThreatDeltaAct1 completionThreatDeltaAct1,
            CompletionThreatDeltaAct2 completionThreatDeltaAct2,
            CompletionThreatDeltaAct3 completionThreatDeltaAct3,

            NumLocationsParamAct1 numLocationsParamAct1,
            NumLocationsParamAct2 numLocationsParamAct2,
            NumLocationsParamAct3 numLocationsParamAct3
            ) : base(serviceProvider)
        {
            ZoneService = zoneService ?? throw new ArgumentNullException(nameof(zoneService));

            // Because slot 0 holds null, the arrays can be indexed directly by state.Act.NumAct.
            // An act number of 0 reaches the null slot and throws a NullReferenceException when
            // its members are read. An act number of 4 or more throws IndexOutOfRangeException.
            this.ThreatIncreaseModifiers = ImmutableArray.Create<ActGoalThreatIncreaseModifierConsoleVar<ExpandDomainActGoal>>(
                null!, // position 0 left unused, 1st act is 1
                act1Modifier,
                act2Modifier,
                act3Modifier
                );

            this.CompletionThreatDeltas = ImmutableArray.Create<ActGoalCompletionThreatDeltaConsoleVar<ExpandDomainActGoal>>(
                null!, // position 0 left unused, 1st act is 1
                completionThreatDeltaAct1,
                completionThreatDeltaAct2,
                completionThreatDeltaAct3
                );

            this.NumLocationsParams = ImmutableArray.Create<ActGoalParamsConsoleVar<ExpandDomainActGoal>>(
                null!, // position 0 left unused, 1st act is 1
                numLocationsParamAct1,
                numLocationsParamAct2,
                numLocationsParamAct3);
        }

        /// <summary>
        /// The core carries no data, and both the state and the identifier are ignored, so every
        /// synthesis gives an equivalent core.
        /// </summary>
        public override ExpandDomainActGoalCore SynthesizeCore(GameState state, string actGoalIdentifier)
        {
            return new ExpandDomainActGoalCore();
        }

        /// <summary>
        /// For example, in act 2 with the attribute defaults, this builds a goal with multiplier
        /// 1.0, completion delta 0 and a target of 8 locations.
        /// </summary>
        public override GameState ApplyGoalUnenriched(GameState state, ExpandDomainActGoalCore actGoalCore, bool withWinConstraint)
        {
            int numAct = state.Act.NumAct;
            // The location parameter's value is cast to int, which truncates toward zero, so a
            // tuned value of 13.7 gives a target of 13.
            var actGoal = new ExpandDomainActGoal(
                this.ThreatIncreaseModifiers[numAct].Multiplier,
                this.CompletionThreatDeltas[numAct].Value,
                (int)this.NumLocationsParams[numAct].Value);
            // Here withWinConstraint is only forwarded and does not change which location target
            // is chosen.
            return AddGoalToState(state, actGoal, withWinConstraint);
        }

        /// <summary>
        /// Default threat-increase multiplier is 1.0 in every act.
        /// </summary>
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 1, null)]
        public class ThreatIncreaseModifierAct1 : ActGoalThreatIncreaseModifierConsoleVar<ExpandDomainActGoal> { }
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 2, null)]
        public class ThreatIncreaseModifierAct2 : ActGoalThreatIncreaseModifierConsoleVar<ExpandDomainActGoal> { }
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 3, null)]
        public class ThreatIncreaseModifierAct3 : ActGoalThreatIncreaseModifierConsoleVar<ExpandDomainActGoal> { }

        /// <summary>
        /// Default completion threat delta is 0 in every act.
        /// </summary>
        [ActGoalCompletionThreatDeltaByAct(0, 1, null)]
        public class CompletionThreatDeltaAct1 : ActGoalCompletionThreatDeltaConsoleVar<ExpandDomainActGoal> { }
        [ActGoalCompletionThreatDeltaByAct(0, 2, null)]
        public class CompletionThreatDeltaAct2 : ActGoalCompletionThreatDeltaConsoleVar<ExpandDomainActGoal> { }
        [ActGoalCompletionThreatDeltaByAct(0, 3, null)]
        public class CompletionThreatDeltaAct3 : ActGoalCompletionThreatDeltaConsoleVar<ExpandDomainActGoal> { }

        /// <summary>
        /// Default location targets rise across the acts: 4, then 8, then 13.
        /// </summary>
        [ActGoalParamByAct(4f, 1, null, null)]
        public class NumLocationsParamAct1 : ActGoalParamsConsoleVar<ExpandDomainActGoal> { }
        [ActGoalParamByAct(8f, 2, null, null)]
        public class NumLocationsParamAct2 : ActGoalParamsConsoleVar<ExpandDomainActGoal> { }
        [ActGoalParamByAct(13f, 3, null, null)]
        public class NumLocationsParamAct3 : ActGoalParamsConsoleVar<ExpandDomainActGoal> { }
    }
}
