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
    internal class DefeatArmyActGoalApplier : ActGoalApplierBase<DefeatArmyActGoalCore>
    {
        private readonly IZoneService ZoneService;
        private readonly IUnitService UnitService;
        private readonly ImmutableArray<ActGoalThreatIncreaseModifierConsoleVar<DefeatArmyActGoal>> ThreatIncreaseModifiers;
        private readonly ImmutableArray<ActGoalCompletionThreatDeltaConsoleVar<DefeatArmyActGoal>> CompletionThreatDeltas;

        public override IReadOnlyList<string> ActGoalIdentifiers { get; } = ImmutableArray.Create("DEFEAT_ARMY");

        public DefeatArmyActGoalApplier(
            IServiceProvider serviceProvider,
            IZoneService zoneService,
            IUnitService unitService,

            ThreatIncreaseModifierAct1 act1Modifier,
            ThreatIncreaseModifierAct2 act2Modifier,
            ThreatIncreaseModifierAct3 act3Modifier,

            CompletionThreatDeltaAct1 completionThreatDeltaAct1,
            CompletionThreatDeltaAct2 completionThreatDeltaAct2,
            CompletionThreatDeltaAct3 completionThreatDeltaAct3
            ) : base(serviceProvider)
        {
            ZoneService = zoneService ?? throw new ArgumentNullException(nameof(zoneService));
            UnitService = unitService ?? throw new ArgumentNullException(nameof(unitService));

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

        public override DefeatArmyActGoalCore SynthesizeCore(GameState state, string actGoalIdentifier)
        {
            // The strongest threat unit leads the army; with none in play, every threat unit must be defeated.
            var units = ZoneService.GetCards(state, CardType.Unit, CardZone.Board, CardOwnershipQuery.Threat);
            if (units.Length == 0)
            {
                return new DefeatArmyActGoalCore(-1);
            }
            return new DefeatArmyActGoalCore(units.MaxBy(u => UnitService.CalculateEffectiveStrength(u)).ID);
        }

        public override GameState ApplyGoalUnenriched(GameState state, DefeatArmyActGoalCore actGoalCore, bool withWinConstraint)
        {
            int numAct = state.Act.NumAct;
            var actGoal = new DefeatArmyActGoal(
                this.ThreatIncreaseModifiers[numAct].Multiplier,
                this.CompletionThreatDeltas[numAct].Value,
                actGoalCore.UnitCardID);
            return AddGoalToState(state, actGoal, withWinConstraint);
        }

        [ActGoalThreatIncreaseMultiplierByAct(1.0, 1, null)]
        public class ThreatIncreaseModifierAct1 : ActGoalThreatIncreaseModifierConsoleVar<DefeatArmyActGoal> { }
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 2, null)]
        public class ThreatIncreaseModifierAct2 : ActGoalThreatIncreaseModifierConsoleVar<DefeatArmyActGoal> { }
        [ActGoalThreatIncreaseMultiplierByAct(1.0, 3, null)]
        public class ThreatIncreaseModifierAct3 : ActGoalThreatIncreaseModifierConsoleVar<DefeatArmyActGoal> { }

        [ActGoalCompletionThreatDeltaByAct(0, 1, null)]
        public class CompletionThreatDeltaAct1 : ActGoalCompletionThreatDeltaConsoleVar<DefeatArmyActGoal> { }
        [ActGoalCompletionThreatDeltaByAct(0, 2, null)]
        public class CompletionThreatDeltaAct2 : ActGoalCompletionThreatDeltaConsoleVar<DefeatArmyActGoal> { }
        [ActGoalCompletionThreatDeltaByAct(0, 3, null)]
        public class CompletionThreatDeltaAct3 : ActGoalCompletionThreatDeltaConsoleVar<DefeatArmyActGoal> { }
    }
}
