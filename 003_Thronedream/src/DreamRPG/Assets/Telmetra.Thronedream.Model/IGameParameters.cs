/*
 * Declares read-only tuning values grouped into regions for set-up, narration timing, event,
 * threat, planning-card, effect, card and turn construction, on top of the members of
 * IGameParametersCore. Values are plain numbers, per-difficulty or weight arrays, Weighted lists
 * that pair options with weights, and lookup tables keyed by resource, card type, card source or a
 * pair of these.
 */
using System.Collections.Immutable;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model
{
    /// <summary>
    /// The parameters for all randomised aspects of the game similar to GDD 
    /// </summary>
    public interface IGameParameters : IGameParametersCore
    {
        // You may wish to implement this interface explicitly in order to centralise all parameters in a given location
        // See https://learn.microsoft.com/en-us/aspnet/core/fundamentals/configuration/options for more 

        #region Game Set Up
        BoardPos BoardSize { get; }
        /// <summary>
        /// Set-up mixes board geometry as BoardPos values, card and loyalty counts, and
        /// ResourceAmount values for starting resources and starting generation.
        /// </summary>
        BoardPos HomePosition { get; }
        int NumCardsInitialHand { get; }
        int NumPlanningCards { get; }
        int MaxCharacterLoyalty { get; }
        ResourceAmount StartingResources { get; }
        ResourceAmount StartingResourceGeneration { get; }
        #endregion

        #region When and how to generate narration elements (pivotal moments etc)
        /// <summary>
        /// Narration timing is given as turn numbers, turn spacings and value thresholds; the
        /// _ByDifficulty array holds the mid-game threshold as a list rather than a single number.
        /// </summary>
        int WinGameThreshold { get; }
        int MinorWinTurnNumber { get; }
        double MinCardValueInitialHand { get; }  
        double MaxCardValueInitialHand { get; }
        double CardValueMaxResourceGenerationModifier { get; }
        ImmutableArray<double> MaxValueThresholdForMidGame_ByDifficulty { get; }
        int MinimumTurnsUnsummarized { get; }
        int TurnOfFirstPivotalMoment { get; }
        int NumTurnsBetweenPivotalMoments { get; }
        int StoryCharacterSaliencyWindowSize { get; }
        #endregion

        #region Event Construction
        /// <summary>
        /// Event values use a half-range multiplier, as threat values and card costs also do.
        /// </summary>
        double EventValue_HalfRangeMultiplier { get; }
        ImmutableArray<double> NumOutcomesWithLoyaltyEffectWeights { get; }
        int EventRelateFromTopNCharacters_Pivotal { get; }
        int EventRelateFromTopNCharacters_NonPivotal { get; }
        /// <summary>
        /// Both tables are keyed by a (CardSource, CardType) pair, so indexing a pair with no entry
        /// throws KeyNotFoundException; the early and regular tables have the same shape.
        /// </summary>
        IReadOnlyDictionary<(CardSource, CardType), ImmutableArray<double>> NumEffectWeightsByCardSourceAndType_Early { get; }
        IReadOnlyDictionary<(CardSource, CardType), ImmutableArray<double>> NumEffectWeightsByCardSourceAndType { get; }
        #endregion

        #region Threat Construction
        /// <summary>
        /// Threat value comes from a base and a per-turn common ratio, each given as a
        /// per-difficulty array.
        /// </summary>
        ImmutableArray<double> ThreatValue_Base_ByDifficulty { get; }
        ImmutableArray<double> ThreatValue_CommonRatioPerTurn_ByDifficulty { get; }
        double ThreatValue_HalfRangeMultiplier { get; }
        /// <summary>
        /// This table holds plain double[] arrays per card type, while card-type weights by source
        /// use Weighted&lt;CardType&gt; entries that pair each type with its weight.
        /// </summary>
        IReadOnlyDictionary<CardType, double[]> ThreadDuplicateWeightsByCardType { get; }
        IReadOnlyDictionary<CardSource, ImmutableArray<Weighted<CardType>>> CardTypeWeightsBySource { get; }
        #endregion Threat Construction

        #region Planning Card Construction
        /// <summary>
        /// For planning-card costs, unit values per resource are given before scaling, and a
        /// separate factor applies to non-gold costs.
        /// </summary>
        double CardCostValue_HalfRangeMultiplier { get; }
        ImmutableArray<double> PlanningCard_NumCostResourceTypeWeights { get; }
        double ScalingFactorForNonGoldCosts { get; }
        IReadOnlyDictionary<Resource, double> ResourceUnitValueBeforeScaling { get; }
        #endregion

        #region Effect Construction (by Effect type)

        /// <summary>
        /// Effect values are mostly multipliers and per-resource unit values, with one
        /// Resource-keyed table for each kind of resource generation; a resource missing from a
        /// table has no value to look up.
        /// </summary>
        IReadOnlyDictionary<Resource, double> ResourceGenerationUnitValue { get; }
        double ResourceGenerationNegativeValueMultiplier { get; }
        IReadOnlyDictionary<Resource, double> ResourceGenerationIfCharacterUnitValue { get; }
        IReadOnlyDictionary<Resource, double> ResourceGenerationIfUnitUnitValue { get; }
        IReadOnlyDictionary<Resource, double> ResourceGenerationIfResourceLinked { get; }
        double EntryPointValue { get; }
        double GenerateOneMoreOfFirstResourceValue { get; }
        double DealDamageToAllFriendlyUnitsValueMultiplier { get; }
        /// <summary>
        /// Character and unit movement modifiers are arrays rather than single numbers.
        /// </summary>
        ImmutableArray<double> CharacterMovementModifierValue { get; }
        /// <summary>
        /// These two tables are keyed by CardType, so they need an entry for each card type that is
        /// looked up.
        /// </summary>
        IReadOnlyDictionary<CardType, double> AtEndOfTurnColocatedUnitsHeal_Value_AmountMultiplier { get; }
        IReadOnlyDictionary<CardType, double> HealResidentUnitDamageValueMultiplier { get; }
        double ColocatedUnitsDealLessDamageAmountPower { get; }
        ImmutableArray<double> UnitMovementModifierValue { get; }
        double RepairLocationEffect_Value_AmountMultiplier { get; }
        double DiscardRandomCardValueMultiplier { get; }
        double DealDamageToLocationValue_CardValueMultipler { get; }
        double DealDamageToLocationValue_DamageAmountMultiplier { get; }
        double CanOnlyBePlacedOnResourceModifier { get; }
        double ChangeSpecificCardCost_Value_AmountMultiplier { get; }
        double ThreatUnitHavingBriveEvaluationMultiplier { get; }
        double ThreatUnitHavingBribeEffectValue { get; }
        double DependentCardProbabilityWhenOneCharacter { get; }
        double DependentCardProbabilityWhenMultipleCharacters { get; }
        double DiscardCardIfSpecificCharacterLeavesPlayValue { get; }
        double TradeAbilityEffect_TradeInEfficiency { get; }
        double TradeAbilityEffect_BaseValue { get; }
        double TradeAbilityEffect_OutputValueMultiplier { get; }
        double HealAllInLocation_ExpectedNumTargetUnits { get; }
        double MaxLoyaltyEffectValueMultiplier { get; }
        double GlobalConditionValueMultiplier { get; }

        #endregion

        #region Card Construction (by Card type)
        /// <summary>
        /// Location cards take weights over numbers of access directions, base-resource weights,
        /// integer thresholds for effect-generation modes, and probabilities for secondary effects.
        /// </summary>
        ImmutableArray<double> LocationNumAccessDirectionsWeights { get; }
        ImmutableArray<Weighted<Resource>> LocationCard_BaseResourceWeights { get; }
        ImmutableArray<int> LocationCard_EffectGenerationModeThresholds { get; }
        ImmutableArray<double> LocationCard_ProbGenerateSecondaryEffectsOnlyAtThreshold { get; }

        /// <summary>
        /// Military units also get a common ratio for strength value; each card kind has its own
        /// Weighted&lt;Resource&gt; list of base resources.
        /// </summary>
        double MilitaryStrengthValueMultiplier_CommonRatio { get; }
        ImmutableArray<Weighted<Resource>> MilitaryUnitCard_BaseResourceWeights { get; }

        /// <summary>
        /// The two loyalty effect multipliers are named as a minimum and a maximum value ratio.
        /// </summary>
        double LoyaltyEffectMinValueRatioMultiplier { get; }
        double LoyaltyEffectMaxValueRatioMultiplier { get; }
        ImmutableArray<Weighted<Resource>> CharacterCard_BaseResourceWeights { get; }

        ImmutableArray<Weighted<Resource>> ActionCard_BaseResourceWeights { get; }

        ImmutableArray<Weighted<Resource>> ConditionLocalCard_BaseResourceWeights { get; }
        ImmutableArray<Weighted<Resource>> ConditionGlobalCard_BaseResourceWeights { get; }
        /// <summary>
        /// Threat unit placement combines a base weight, a weight for positions next to a player
        /// location and a multiplier for linked locations; threat conditions pick removal patterns
        /// and timer turns from Weighted lists.
        /// </summary>
        double ThreatUnitInitialPositionBaseWeight { get; }
        double ThreatUnitInitialPositionNextToPlayerLocationWeight { get; }
        double ThreatUnitInitialPositionLinkedToLocationWeightMultiplier { get; }
        ImmutableArray<Weighted<ConditionPattern>> ThreatConditionRemovalWeights { get; }
        ImmutableArray<Weighted<int>> ThreatConditionOnTimerTurnWeights { get; }
        double ThreatConditionOngoingRemovableEffectsValueMultiplier { get; }
        double ThreatConditionTimedRemovableEffectsValueMultiplierPerTurn { get; }

        #endregion

        #region Propositional Construction
        // First Act
        int NumFirstActTurns { get; }

        // Over all Acts (including first Act)
        int NumMinNonFirstActTurns { get; }
        /// <summary>
        /// Act lengths are turn counts: a single count for the first act, and a minimum and a
        /// maximum for the other acts.
        /// </summary>
        int NumMaxNonFirstActTurns { get; }

        #endregion
    }
}
