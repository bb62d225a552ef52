/*
 * Builds, once at construction, a fixed table that gives each EffectLocation a weighted list of
 * effect factories for effect synthesis. The constructor reads console variables to get a
 * targeted-heal switch and several weight multipliers. It then creates a new factory instance for
 * every entry, hands each factory the services it needs, and stores each list in a dictionary
 * keyed by location. Finally it sorts that dictionary by enum value and flattens it into an array,
 * so a lookup is a plain index by the location's integer value. Console variable values are read
 * only here, so later changes do not alter the stored weights.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards.Effects;
using Telmetra.Thronedream.Model.Cards.Generation;
using Telmetra.Thronedream.Model.Characters;
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Locations.Effects;
using Telmetra.Thronedream.Model.Resources.Effects;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Units.Effects;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Utility;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Effects.Synthesis
{
    /// <summary>
    /// Holds no mutable state after construction: the whole table is built in the constructor and
    /// only read afterwards through GetWeightedEffectFactories.
    /// </summary>
    internal class EffectFactoryTable : IEffectFactoryTable
    {
        /// <summary>
        /// Each nested class serves as the type key passed to GetVar&lt;T&gt;, and its attribute
        /// supplies the name, default value and help text. Its value is read into
        /// primaryLocationTargetedHealMultiplier and used only in the Planning_Location list. There
        /// it scales the targeted-heal entry, which exists only when targeted heal is switched on;
        /// at the default of 1.0 that entry keeps its base weight of 1.
        /// </summary>
        [ConsoleVar("Units_TargetedHeal_OnLocationPrimary_WeightMultiplier", 1.0f,
                     "Multiplier for the probability weight of targeted heal effects on locations when chosen as a primary effect. " +
                     "Requires restart to take effect.")]
        private class PrimaryLocationTargetedHealWeightMultiplierConsoleVar : ConsoleVariableFloat { }

        /// <summary>
        /// Read into secondaryLocationTargetedHealMultiplier and used only by the
        /// Planning_Location_Secondary list. There the targeted-heal entry has a base weight of 2,
        /// so at the default of 1.5 it gets 2 * 1.5 = 3.
        /// </summary>
        [ConsoleVar("Units_TargetedHeal_OnLocationSecondary_WeightMultiplier", 1.5f,
                     "Multiplier for the probability weight of targeted heal effects on locations when chosen as a secondary effect. " +
                     "Requires restart to take effect.")]
        private class SecondaryLocationTargetedHealWeightMultiplierConsoleVar : ConsoleVariableFloat { }

        /// <summary>
        /// Read into characterTargetedHealMultiplier and used only by the Planning_Character list,
        /// where 2 * 1.5 gives weight 3 at the default. It has no effect on
        /// Planning_Character_Loyalty, which handles heals differently.
        /// </summary>
        [ConsoleVar("Units_TargetedHeal_OnCharacter_WeightMultiplier", 1.5f,
                     "Multiplier for the probability weight of targeted heal effects on characters. " +
                     "Requires restart to take effect.")]
        private class CharacterTargetedHealWeightMultiplierConsoleVar : ConsoleVariableFloat { }

        /// <summary>
        /// Read into localConditionTargetedHealMultiplier and used only by the
        /// Planning_ConditionLocal list, where 2 * 1.5 gives weight 3 at the default.
        /// </summary>
        [ConsoleVar("Units_TargetedHeal_OnLocalCondition_WeightMultiplier", 1.5f,
                     "Multiplier for the probability weight of targeted heal effects on local conditions. " +
                     "Requires restart to take effect.")]
        private class LocalConditionTargetedHealWeightMultiplierConsoleVar : ConsoleVariableFloat { }

        /// <summary>
        /// Its value is used directly as the weight of the Threat_ConditionGlobal_OnTimer entry,
        /// not multiplied by a base. The same factory type in Threat_Action keeps a fixed weight of
        /// 1.
        /// </summary>
        [ConsoleVar("Units_DealDamageToAllFriendlyUnits_ConditionWeightMultiplier", 1f,
                     "Multiplier for the probability weight of the deal damage to all friendly units effect on threat global conditions. " +
                     "Requires restart to take effect.")]
        private class DealDamageToAllFriendlyUnitsConditionWeightMultiplierConsoleVar : ConsoleVariableFloat { }

        /// <summary>
        /// Builds every location's list eagerly. Each list entry constructs its own factory object,
        /// so a factory type that appears in several lists, or twice in one list with different
        /// flags, is a separate instance each time.
        /// </summary>
        public EffectFactoryTable(
            IServiceProvider serviceProvider,
            IGameParameters gameParameters,
            IConsoleVariables consoleVariables,
            IResourceValuator resourceValuator,
            IZoneService zoneService,
            IProgressionService progressionService,
            IUnitService unitService,
            ILocationService locationService,
            IThreatService threatService,
            ISpecificCardEffectProximityService specificProxSrv,
            ProximityToPivotalThreatsWeighter proxToPivotalWeighter)
        {
            // Only a value of exactly 1 turns targeted heal on; 0 or any other value selects the
            // end-of-turn colocated heal in the lists that branch on this flag.
            bool useTargetedHeal = consoleVariables.GetVar<UseTargetedHealConsoleVar>().Value == 1;

            // Scales only one entry: the ColocatedUnitsDealLessDamage factory in Planning_Unit.
            // Every other list gives that factory a fixed weight.
            float unitCombatAdvManipMult
                = consoleVariables.GetVar<PlayerUnitCombatAdvWeightMultiplierConsoleVar>().Value;

            // Used only as the weight of the unit movement modifier entry in Planning_Unit, where
            // it is multiplied by a base of 1.
            float unitMovementModifierEffectWeight
                = consoleVariables.GetVar<UnitMovementModifierEffectFactory.EffectWeightConsoleVar>().Value;

            // Scales the three ResourcePerTurn-style entries in Planning_ConditionLocal, and no
            // other list.
            float localConditionResourceEffectsMultiplier
                = consoleVariables.GetVar<LocalConditionResourceGenerationWeightMultiplierConsoleVar>().Value;
            float primaryLocationTargetedHealMultiplier
                = consoleVariables.GetVar<PrimaryLocationTargetedHealWeightMultiplierConsoleVar>().Value;
            float secondaryLocationTargetedHealMultiplier
                = consoleVariables.GetVar<SecondaryLocationTargetedHealWeightMultiplierConsoleVar>().Value;
            float characterTargetedHealMultiplier
                = consoleVariables.GetVar<CharacterTargetedHealWeightMultiplierConsoleVar>().Value;
            float localConditionTargetedHealMultiplier
                = consoleVariables.GetVar<LocalConditionTargetedHealWeightMultiplierConsoleVar>().Value;

            // Kept separate from the other multipliers because it becomes a full weight in
            // Threat_ConditionGlobal_OnTimer.
            float dealDamageToAllFriendlyUnitsCondWeightMultiplier
                = consoleVariables.GetVar<DealDamageToAllFriendlyUnitsConditionWeightMultiplierConsoleVar>().Value;

            // Used only as a staging area during construction. Dictionary.Add throws if a location
            // is added twice, so each EffectLocation may appear at most once below.
            var locationWeightedEffectFactories = new System.Collections.Generic.Dictionary<EffectLocation, ImmutableArray<Weighted<IEffectFactory>>>();

            // Eight factories with weights summing to 14. The loyalty increment (weight 2) and
            // damage reduction (weight 4) entries use the same factory types as the planning
            // lists, but here they sit among hostile-unit effects.
            locationWeightedEffectFactories.Add(EffectLocation.Threat_Unit, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new ColocatedCharactersGetLoyaltyIncrementFirstTimeEffectFactory(gameParameters, consoleVariables), 2),
                new Weighted<IEffectFactory>(new UnitHealsAdditionalDamagePerTurnEffectFactory(unitService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new ColocatedUnitsDealLessDamageEffectFactory(gameParameters, unitService, zoneService, consoleVariables), 4),
                new Weighted<IEffectFactory>(new PayToRemoveFromPlayEffectFactory(gameParameters, resourceValuator, unitService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new UnitInitiallyImmobileEffectFactory(serviceProvider), 1),
                new Weighted<IEffectFactory>(new DealDamageOnMoveEffectFactory(unitService, consoleVariables), 2),
                new Weighted<IEffectFactory>(new UnitDealsModifiedDamageEffectFactory(unitService, consoleVariables, positiveAmount:true), 1),
                new Weighted<IEffectFactory>(new UnitDealsBonusDamagePerOpponentEffectFactory(unitService, consoleVariables), 2),
            }.ToImmutableArray());

            // Total weight is 7.4, with the loyalty factory at 2.4 the heaviest.
            // DamageSpecificUnit targets player-owned units here, and the loyalty factory is built
            // with isEventEffect false, unlike Event_LoyaltyEffect.
            locationWeightedEffectFactories.Add(EffectLocation.Threat_Action, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new DamageSpecificUnitEffectFactory(unitService, zoneService, specificProxSrv, proxToPivotalWeighter, consoleVariables, isUnitOwnedByPlayer:true), 1),
                new Weighted<IEffectFactory>(new ModifySpecificCharacterLoyaltyEffectFactory(gameParameters, zoneService, specificProxSrv, proxToPivotalWeighter, consoleVariables, isEventEffect:false), 2.4),
                new Weighted<IEffectFactory>(new DamageSpecificLocationEventEffectFactory(zoneService, locationService, unitService, specificProxSrv, consoleVariables, proxToPivotalWeighter), 1),
                new Weighted<IEffectFactory>(new DealDamageToAllFriendlyUnitsEffectFactory(consoleVariables, unitService, zoneService), 1),
                new Weighted<IEffectFactory>(new ResourceEffectFactory(resourceValuator, consoleVariables), 1),
                new Weighted<IEffectFactory>(new ChangeSpecificCardCostEffectFactory(gameParameters, resourceValuator, zoneService, consoleVariables), 1)
            }.ToImmutableArray());

            // Six entries of equal weight, so with weight-proportional choice each would be picked
            // 1 time in 6.
            locationWeightedEffectFactories.Add(EffectLocation.Threat_ConditionLocal_Ongoing, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new ColocatedCharactersGetLoyaltyDecrementAtEndOfTurnEffectFactory(gameParameters, consoleVariables), 1),
                new Weighted<IEffectFactory>(new ColocatedUnitsDealLessDamageEffectFactory(gameParameters, unitService, zoneService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new ColocatedUnitsDealModifiedDamageEffectFactory(unitService, zoneService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new UnitsCannotMoveThroughLocationEffectFactory(consoleVariables), 1),
                new Weighted<IEffectFactory>(new AtEndOfTurnDealXDamageToLocationRemovingFromPlayWhenZeroEffectFactory(consoleVariables), 1),
                new Weighted<IEffectFactory>(new AtEOTColocatedUnitsTakeDamageEffectFactory(unitService, consoleVariables), 1),
            }.ToImmutableArray());


            // Same six factory types and weights as Threat_ConditionLocal_Ongoing, listed in a
            // different order. Any code that depends on position within a list will see the two
            // differ.
            locationWeightedEffectFactories.Add(EffectLocation.Threat_ConditionLocal_Ongoing_Removable, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new ColocatedCharactersGetLoyaltyDecrementAtEndOfTurnEffectFactory(gameParameters, consoleVariables), 1),
                new Weighted<IEffectFactory>(new AtEndOfTurnDealXDamageToLocationRemovingFromPlayWhenZeroEffectFactory(consoleVariables), 1),
                new Weighted<IEffectFactory>(new AtEOTColocatedUnitsTakeDamageEffectFactory(unitService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new ColocatedUnitsDealLessDamageEffectFactory(gameParameters, unitService, zoneService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new ColocatedUnitsDealModifiedDamageEffectFactory(unitService, zoneService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new UnitsCannotMoveThroughLocationEffectFactory(consoleVariables), 1),
            }.ToImmutableArray());


            // Three equally weighted one-shot effects aimed at the condition's current location
            // and the units or characters there.
            locationWeightedEffectFactories.Add(EffectLocation.Threat_ConditionLocal_OnTimer, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new DealDamageToCurrentLocationEffectFactory(unitService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new DealDamageToUnitsInCurrentLocationEffectFactory(unitService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new OnPlayModifyLoyaltyOfColocatedCharactersEffectFactory(gameParameters, zoneService, consoleVariables), 1),
            }.ToImmutableArray());

            // Holds a single entry, so selection for this location always yields a
            // PayToRemoveFromPlay factory.
            locationWeightedEffectFactories.Add(EffectLocation.Threat_ConditionLocal_Removal, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new PayToRemoveFromPlayEffectFactory(gameParameters, resourceValuator, unitService, consoleVariables), 1),
            }.ToImmutableArray());

            // UnitsDealModifiedDamage receives false positionally for the parameter named
            // isBonusToPlayerUnits elsewhere in this table.
            locationWeightedEffectFactories.Add(EffectLocation.Threat_ConditionGlobal_Ongoing, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new ResourcePerTurnEffectFactory(gameParameters, consoleVariables), 1),
                new Weighted<IEffectFactory>(new UnitsDealModifiedDamageEffectFactory(unitService, threatService, consoleVariables, false), 1),
            }.ToImmutableArray());

            // Same contents and weights as Threat_ConditionGlobal_Ongoing, built as separate
            // factory instances.
            locationWeightedEffectFactories.Add(EffectLocation.Threat_ConditionGlobal_Ongoing_Removable, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new ResourcePerTurnEffectFactory(gameParameters, consoleVariables), 1),
                new Weighted<IEffectFactory>(new UnitsDealModifiedDamageEffectFactory(unitService, threatService, consoleVariables, false), 1),
            }.ToImmutableArray());

            // The damage entry's weight comes straight from the console variable. At the default
            // of 1 both entries are equally weighted; a value of 0 leaves only the discard entry
            // with a non-zero weight.
            locationWeightedEffectFactories.Add(EffectLocation.Threat_ConditionGlobal_OnTimer, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new DealDamageToAllFriendlyUnitsEffectFactory(consoleVariables, unitService, zoneService), dealDamageToAllFriendlyUnitsCondWeightMultiplier),
                new Weighted<IEffectFactory>(new DiscardRandomCardEffectFactory(gameParameters, progressionService), 1),
            }.ToImmutableArray());

            // Same single-entry removal list as the local variant, so its selection is fixed.
            locationWeightedEffectFactories.Add(EffectLocation.Threat_ConditionGlobal_Removal, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new PayToRemoveFromPlayEffectFactory(gameParameters, resourceValuator, unitService, consoleVariables), 1),
            }.ToImmutableArray());

            // Two entries are scaled by console variables: the movement modifier and the colocated
            // damage reduction, each with base weight 1. UnitDealsModifiedDamage has weight 0.1,
            // so it is picked much less often than the other weight-1 entries.
            locationWeightedEffectFactories.Add(EffectLocation.Planning_Unit, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new AtEndOfTurnLocationRepairsDamageEffectFactory(gameParameters, unitService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new UnitHealsAdditionalDamagePerTurnEffectFactory(unitService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new UnitMovementModifierEffectFactory(gameParameters, consoleVariables), 1 * unitMovementModifierEffectWeight),
                new Weighted<IEffectFactory>(new ColocatedUnitsDealLessDamageEffectFactory(gameParameters, unitService, zoneService, consoleVariables), 1 * unitCombatAdvManipMult),
                new Weighted<IEffectFactory>(new DealDamageToAdjacentUnitAbilityEffectFactory(unitService, zoneService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new OnPlaySpecificCharacterGetsLoyaltyModifierEffectFactory(gameParameters, zoneService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new DealDamageOnMoveEffectFactory(unitService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new UnitDealsModifiedDamageEffectFactory(unitService, consoleVariables, positiveAmount:true), 0.1),
            }.ToImmutableArray());

            // The last element is chosen by useTargetedHeal when the list is built, so the list
            // holds exactly one of the two heal factories and has five entries either way. With
            // targeted heal on, the heal factory is given ResourceAmount.Free.
            locationWeightedEffectFactories.Add(EffectLocation.Planning_Location, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new ResourcePerTurnEffectFactory(gameParameters, consoleVariables), 1),
                new Weighted<IEffectFactory>(new ResourcePerTurnIfCharacterEffectFactory(gameParameters, consoleVariables), 1.5),
                new Weighted<IEffectFactory>(new ResourcePerTurnIfUnitEffectFactory(gameParameters, consoleVariables), 1),
                new Weighted<IEffectFactory>(new ResourcePerTurnIfResourceLinkedEffectFactory(gameParameters, consoleVariables), 1),
                useTargetedHeal ?
                new Weighted<IEffectFactory>(new HealResidentUnitDamageAbilityEffectFactory(consoleVariables, gameParameters, unitService, ResourceAmount.Free), 1 * primaryLocationTargetedHealMultiplier) :
                new Weighted<IEffectFactory>(new AtEndOfTurnColocatedUnitsHealEffectFactory(gameParameters, unitService), 1),
            }.ToImmutableArray());

            // Base weights here are mostly 2 or higher, against 1 to 1.5 in Planning_Location.
            // With targeted heal on and default multipliers the heal entry reaches 3, equal to the
            // two heaviest entries.
            locationWeightedEffectFactories.Add(EffectLocation.Planning_Location_Secondary, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new ResourcePerTurnEffectFactory(gameParameters, consoleVariables), 2),
                new Weighted<IEffectFactory>(new ResourcePerTurnIfCharacterEffectFactory(gameParameters, consoleVariables), 2),
                new Weighted<IEffectFactory>(new ResourcePerTurnIfUnitEffectFactory(gameParameters, consoleVariables), 2),
                new Weighted<IEffectFactory>(new ResourcePerTurnIfResourceLinkedEffectFactory(gameParameters, consoleVariables), 2),
                useTargetedHeal ?
                new Weighted<IEffectFactory>(new HealResidentUnitDamageAbilityEffectFactory(consoleVariables, gameParameters, unitService, ResourceAmount.Free), 2 * secondaryLocationTargetedHealMultiplier) :
                new Weighted<IEffectFactory>(new AtEndOfTurnColocatedUnitsHealEffectFactory(gameParameters, unitService), 2),
                new Weighted<IEffectFactory>(new ColocatedCharactersGetLoyaltyDecrementAtEndOfTurnEffectFactory(gameParameters, consoleVariables), 1.5),
                new Weighted<IEffectFactory>(new ColocatedCharactersGetLoyaltyIncrementFirstTimeEffectFactory(gameParameters, consoleVariables), 1.5),
                new Weighted<IEffectFactory>(new ColocatedUnitsDealLessDamageEffectFactory(gameParameters, unitService, zoneService, consoleVariables), 3),
                new Weighted<IEffectFactory>(new DealDamageToAdjacentUnitAbilityEffectFactory(unitService, zoneService, consoleVariables), 3),
                new Weighted<IEffectFactory>(new OnPlaySpecificCharacterGetsLoyaltyModifierEffectFactory(gameParameters, zoneService, consoleVariables), 2),
            }.ToImmutableArray());

            // As in the location lists, only one heal factory is included. With targeted heal on
            // at the default 1.5 its weight is 3; with it off, the end-of-turn heal keeps weight
            // 2. The ResourcePerTurn entry is built with Resource.Influence.
            locationWeightedEffectFactories.Add(EffectLocation.Planning_Character, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new GenerateOneMoreOfFirstResourceEffectFactory(gameParameters, consoleVariables), 2),
                new Weighted<IEffectFactory>(new AtEndOfTurnLocationRepairsDamageEffectFactory(gameParameters, unitService, consoleVariables), 2),
                new Weighted<IEffectFactory>(new CharacterMovementModifierEffectFactory(gameParameters), 1),
                new Weighted<IEffectFactory>(new CharacterInitialLoyaltyModifierEffectFactory(gameParameters, consoleVariables), 1),
                new Weighted<IEffectFactory>(new ColocatedUnitsDealLessDamageEffectFactory(gameParameters, unitService, zoneService, consoleVariables), 3),
                new Weighted<IEffectFactory>(new ResourcePerTurnEffectFactory(gameParameters, consoleVariables, Resource.Influence), 2),
                useTargetedHeal ?
                new Weighted<IEffectFactory>(new HealResidentUnitDamageAbilityEffectFactory(consoleVariables, gameParameters, unitService, ResourceAmount.Free), 2 * characterTargetedHealMultiplier) :
                new Weighted<IEffectFactory>(new AtEndOfTurnColocatedUnitsHealEffectFactory(gameParameters, unitService), 2),
                new Weighted<IEffectFactory>(new ColocatedCharactersGetLoyaltyDecrementAtEndOfTurnEffectFactory(gameParameters, consoleVariables), 1.5),
                new Weighted<IEffectFactory>(new ColocatedCharactersGetLoyaltyIncrementFirstTimeEffectFactory(gameParameters, consoleVariables), 1.5),
                new Weighted<IEffectFactory>(new DealDamageToAdjacentUnitAbilityEffectFactory(unitService, zoneService, consoleVariables), 2),
                new Weighted<IEffectFactory>(new OnPlaySpecificCharacterGetsLoyaltyModifierEffectFactory(gameParameters, zoneService, consoleVariables), 2),
                new Weighted<IEffectFactory>(new DealDamageOnMoveEffectFactory(unitService, consoleVariables), 2),

            }.ToImmutableArray());

            // Unlike the other lists, the end-of-turn heal is always present here. When targeted
            // heal is on its weight drops to 0 instead of being swapped out, and no targeted-heal
            // factory is added, so the list keeps eight entries in both modes.
            locationWeightedEffectFactories.Add(EffectLocation.Planning_Character_Loyalty, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new GenerateOneMoreOfFirstResourceEffectFactory(gameParameters, consoleVariables), 1),
                new Weighted<IEffectFactory>(new AtEndOfTurnLocationRepairsDamageEffectFactory(gameParameters, unitService, consoleVariables), 3),
                new Weighted<IEffectFactory>(new CharacterMovementModifierEffectFactory(gameParameters), 1),
                new Weighted<IEffectFactory>(new ColocatedUnitsDealLessDamageEffectFactory(gameParameters, unitService, zoneService, consoleVariables), 2),
                new Weighted<IEffectFactory>(new ResourcePerTurnEffectFactory(gameParameters, consoleVariables, Resource.Influence), 1),
                new Weighted<IEffectFactory>(new AtEndOfTurnColocatedUnitsHealEffectFactory(gameParameters, unitService), useTargetedHeal ? 0 : 3),
                new Weighted<IEffectFactory>(new ColocatedCharactersGetLoyaltyDecrementAtEndOfTurnEffectFactory(gameParameters, consoleVariables), 1),
                new Weighted<IEffectFactory>(new ColocatedCharactersGetLoyaltyIncrementFirstTimeEffectFactory(gameParameters, consoleVariables), 1),
            }.ToImmutableArray());

            // Five equally weighted one-shot player actions that mix damage to threat units,
            // repair, resources, healing and a loyalty change.
            locationWeightedEffectFactories.Add(EffectLocation.Planning_Action, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new DealDamageToAllThreatUnitsEffectFactory(unitService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new RepairLocationEffectFactory(gameParameters, unitService), 1),
                new Weighted<IEffectFactory>(new ResourceEffectFactory(resourceValuator, consoleVariables), 1),
                new Weighted<IEffectFactory>(new HealAllFriendlyUnitsInTargetLocationEffectFactory(unitService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new OnPlaySpecificCharacterGetsLoyaltyModifierEffectFactory(gameParameters, zoneService, consoleVariables), 1),
            }.ToImmutableArray());

            // With both multipliers at 1 and targeted heal on at the default 1.5, the weights are
            // 1,1,1,1,1,3,2,2,1 and sum to 13. Changing localConditionResourceEffectsMultiplier
            // shifts only the first three entries.
            locationWeightedEffectFactories.Add(EffectLocation.Planning_ConditionLocal, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new ResourcePerTurnEffectFactory(gameParameters, consoleVariables), 1 * localConditionResourceEffectsMultiplier),
                new Weighted<IEffectFactory>(new ResourcePerTurnIfCharacterEffectFactory(gameParameters, consoleVariables), 1 * localConditionResourceEffectsMultiplier),
                new Weighted<IEffectFactory>(new ResourcePerTurnIfUnitEffectFactory(gameParameters, consoleVariables), 1 * localConditionResourceEffectsMultiplier),
                new Weighted<IEffectFactory>(new ColocatedCharactersGetLoyaltyDecrementAtEndOfTurnEffectFactory(gameParameters, consoleVariables), 1),
                new Weighted<IEffectFactory>(new ColocatedCharactersGetLoyaltyIncrementFirstTimeEffectFactory(gameParameters, consoleVariables), 1),
                useTargetedHeal ?
                new Weighted<IEffectFactory>(new HealResidentUnitDamageAbilityEffectFactory(consoleVariables, gameParameters, unitService, ResourceAmount.Free), 2 * localConditionTargetedHealMultiplier) :
                new Weighted<IEffectFactory>(new AtEndOfTurnColocatedUnitsHealEffectFactory(gameParameters, unitService), 2),
                new Weighted<IEffectFactory>(new ColocatedUnitsDealLessDamageEffectFactory(gameParameters, unitService, zoneService, consoleVariables), 2),
                new Weighted<IEffectFactory>(new OnPlaySpecificCharacterGetsLoyaltyModifierEffectFactory(gameParameters, zoneService, consoleVariables), 2),
                new Weighted<IEffectFactory>(new TradeResourceAbilityEffectFactory(gameParameters), 1),
            }.ToImmutableArray());

            // Lists UnitsDealModifiedDamage twice, once as a bonus to player units and once not,
            // at equal weight. Each flag setting therefore has the same chance as the other.
            locationWeightedEffectFactories.Add(EffectLocation.Planning_ConditionGlobal, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new ResourcePerTurnEffectFactory(gameParameters, consoleVariables), 2),
                new Weighted<IEffectFactory>(new UnitsDealModifiedDamageEffectFactory(unitService, threatService, consoleVariables, isBonusToPlayerUnits:true), 1),
                new Weighted<IEffectFactory>(new UnitsDealModifiedDamageEffectFactory(unitService, threatService, consoleVariables, isBonusToPlayerUnits:false), 1),
                new Weighted<IEffectFactory>(new OnPlaySpecificCharacterGetsLoyaltyModifierEffectFactory(gameParameters, zoneService, consoleVariables), 2),
                new Weighted<IEffectFactory>(new TradeResourceAbilityEffectFactory(gameParameters), 1),
            }.ToImmutableArray());

            // Single entry built with isEventEffect true, in contrast to the Threat_Action loyalty
            // entry.
            locationWeightedEffectFactories.Add(EffectLocation.Event_LoyaltyEffect, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new ModifySpecificCharacterLoyaltyEffectFactory(gameParameters, zoneService, specificProxSrv, proxToPivotalWeighter, consoleVariables, isEventEffect:true), 1)
            }.ToImmutableArray());

            // DamageSpecificUnit is built with isUnitOwnedByPlayer false here, while the negative
            // lists pass true.
            locationWeightedEffectFactories.Add(EffectLocation.Event_Positive, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new HealSpecificUnitEventEffectFactory(zoneService, unitService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new DamageSpecificUnitEffectFactory(unitService, zoneService, specificProxSrv, proxToPivotalWeighter, consoleVariables, isUnitOwnedByPlayer:false), 1),
                new Weighted<IEffectFactory>(new RepairSpecificLocationEventEffectFactory(gameParameters, zoneService, unitService, locationService), 1),
                new Weighted<IEffectFactory>(new ResourceEffectFactory(resourceValuator, consoleVariables), 1),
                new Weighted<IEffectFactory>(new ChangeSpecificCardCostEffectFactory(gameParameters, resourceValuator, zoneService, consoleVariables), 1),
            }.ToImmutableArray());

            // Mirrors Event_Positive minus heal and repair, with DamageSpecificUnit aimed at
            // player-owned units.
            locationWeightedEffectFactories.Add(EffectLocation.Event_Negative, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new DamageSpecificUnitEffectFactory(unitService, zoneService, specificProxSrv, proxToPivotalWeighter, consoleVariables, isUnitOwnedByPlayer:true), 1),
                new Weighted<IEffectFactory>(new DamageSpecificLocationEventEffectFactory(zoneService, locationService, unitService, specificProxSrv, consoleVariables, proxToPivotalWeighter), 1),
                new Weighted<IEffectFactory>(new ResourceEffectFactory(resourceValuator, consoleVariables), 1),
                new Weighted<IEffectFactory>(new ChangeSpecificCardCostEffectFactory(gameParameters, resourceValuator, zoneService, consoleVariables), 1),
            }.ToImmutableArray());

            // Holds both DamageSpecificUnit variants as separate weighted entries, one for each
            // ownership flag. Together they carry 2 of the 7 total weight.
            locationWeightedEffectFactories.Add(EffectLocation.Event_PositiveAndNegative, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new HealSpecificUnitEventEffectFactory(zoneService, unitService, consoleVariables), 1),
                new Weighted<IEffectFactory>(new DamageSpecificUnitEffectFactory(unitService, zoneService, specificProxSrv, proxToPivotalWeighter, consoleVariables, isUnitOwnedByPlayer:true), 1),
                new Weighted<IEffectFactory>(new DamageSpecificUnitEffectFactory(unitService, zoneService, specificProxSrv, proxToPivotalWeighter, consoleVariables, isUnitOwnedByPlayer:false), 1),
                new Weighted<IEffectFactory>(new RepairSpecificLocationEventEffectFactory(gameParameters, zoneService, unitService, locationService), 1),
                new Weighted<IEffectFactory>(new DamageSpecificLocationEventEffectFactory(zoneService, locationService, unitService, specificProxSrv, consoleVariables, proxToPivotalWeighter), 1),
                new Weighted<IEffectFactory>(new ResourceEffectFactory(resourceValuator, consoleVariables), 1),
                new Weighted<IEffectFactory>(new ChangeSpecificCardCostEffectFactory(gameParameters, resourceValuator, zoneService, consoleVariables), 1),
            }.ToImmutableArray());


            // Weights 3, 2 and 2 favour the resource effect, which gets 3 of 7.
            locationWeightedEffectFactories.Add(EffectLocation.Event_Positive_Pivotal, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new ResourceEffectFactory(resourceValuator, consoleVariables), 3),
                new Weighted<IEffectFactory>(new ChangeSpecificCardCostEffectFactory(gameParameters, resourceValuator, zoneService, consoleVariables), 2),
                new Weighted<IEffectFactory>(new DamageSpecificUnitEffectFactory(unitService, zoneService, specificProxSrv, proxToPivotalWeighter, consoleVariables, isUnitOwnedByPlayer:false), 2),
            }.ToImmutableArray());

            // Same weights as Event_Positive_Pivotal; only the DamageSpecificUnit ownership flag
            // differs.
            locationWeightedEffectFactories.Add(EffectLocation.Event_Negative_Pivotal, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new ResourceEffectFactory(resourceValuator, consoleVariables), 3),
                new Weighted<IEffectFactory>(new ChangeSpecificCardCostEffectFactory(gameParameters, resourceValuator, zoneService, consoleVariables), 2),
                new Weighted<IEffectFactory>(new DamageSpecificUnitEffectFactory(unitService, zoneService, specificProxSrv, proxToPivotalWeighter, consoleVariables, isUnitOwnedByPlayer:true), 2),
            }.ToImmutableArray());

            // Single entry, so a ResourceEffectFactory is always chosen here.
            locationWeightedEffectFactories.Add(EffectLocation.Event_PositiveAndNegative_Pivotal, new Weighted<IEffectFactory>[] {
                new Weighted<IEffectFactory>(new ResourceEffectFactory(resourceValuator, consoleVariables), 1)
            }.ToImmutableArray());

            // OrderBy on an enum key sorts by its underlying integer value. After sorting, each
            // list's position in the array must equal (int) of its location for the lookup below
            // to work. That holds only when the EffectLocation values run 0, 1, 2 and so on
            // without gaps and every value has been added above. A new EffectLocation therefore
            // needs its own list here.
            WeightedEffectFactories = locationWeightedEffectFactories.OrderBy(kvp => kvp.Key).Select(kvp => kvp.Value).ToImmutableArray();
        }

        /// <summary>
        /// The outer array is indexed by (int)EffectLocation, and each inner array is that
        /// location's weighted factory list. It is assigned once in the constructor, and every
        /// caller receives the same shared factory instances.
        /// </summary>
        private readonly ImmutableArray<ImmutableArray<Weighted<IEffectFactory>>> WeightedEffectFactories;

        /// <summary>
        /// Performs a constant-time index with no dictionary lookup. A location whose integer value
        /// is outside the array's bounds makes the indexer throw instead of returning an empty
        /// list.
        /// </summary>
        public ImmutableArray<Weighted<IEffectFactory>> GetWeightedEffectFactories(EffectLocation location) => WeightedEffectFactories[(int)location];
    }
}
