/*
 * Holds the fixed tuning values for the game model: board size, starting hand and resources, story
 * pacing, threat scaling, and the weights and value multipliers used when cards are generated.
 * Each value is exposed through a virtual property of IGameParameters. Apart from the two board
 * positions, each property returns one constant or readonly field from the lower region, so
 * callers read through the interface while a subclass can override any single value. The lookup
 * tables are frozen dictionaries built once during static initialization. Several tables are meant
 * to be read side by side and depend on matching keys or matching lengths.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Utility;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model
{
    /// <summary>
    /// Adds no constructor; its members are read-only properties backed by constants and readonly
    /// fields, layered on GameParametersCore.
    /// </summary>
    internal class GameParameters : GameParametersCore, IGameParameters
    {
        #region IGameParametersCore implementation

        /// <summary>
        /// Built from the two board constants on each call, so the default board is 21 rows by 21
        /// columns.
        /// </summary>
        public virtual BoardPos BoardSize => new BoardPos(_BoardRows, _BoardColumns);

        /// <summary>
        /// Integer division picks the middle cell: 21 / 2 = 10 on both axes, the centre of indices
        /// 0 to 20 if they count from zero. With an even size such as 20 it would also give 10, the
        /// second of the two middle indices. Because it reads the virtual BoardSize rather than the
        /// constants, a subclass that overrides BoardSize moves the home position along with it.
        /// </summary>
        public virtual BoardPos HomePosition => new BoardPos(
            row: BoardSize.Row / 2,
            column: BoardSize.Column / 2);

        public virtual int NumCardsInitialHand => _NumCardsInitialHand;

        public virtual int NumPlanningCards => _NumPlanningCards;

        public virtual int MaxCharacterLoyalty => _MaxCharacterLoyalty;

        public virtual ResourceAmount StartingResources => _StartingResources;

        public virtual ResourceAmount StartingResourceGeneration => _StartingResourceGeneration;

        public virtual int WinGameThreshold => _WinGameThreshold;

        public virtual int MinorWinTurnNumber => _MinorWinTurnNumber;

        public virtual double MinCardValueInitialHand => _MinCardValueInitialHand;

        public virtual double MaxCardValueInitialHand => _MaxCardValueInitialHand;

        public virtual double CardValueMaxResourceGenerationModifier => _CardValueMaxResourceGenerationModifier;

        /// <summary>
        /// Read by difficulty index; this array and the two threat arrays named by difficulty each
        /// hold five entries, so their lengths have to stay equal.
        /// </summary>
        public virtual ImmutableArray<double> MaxValueThresholdForMidGame_ByDifficulty => _MaxValueThresholdForMidGame_ByDifficulty;

        public virtual int MinimumTurnsUnsummarized => _MinimumTurnsUnsummarized;

        public virtual int TurnOfFirstPivotalMoment => _TurnOfFirstPivotalMoment;

        public virtual int NumTurnsBetweenPivotalMoments => _NumTurnsBetweenPivotalMoments;

        public virtual int StoryCharacterSaliencyWindowSize => _StoryCharacterSaliencyWindowSize;

        public virtual double EventValue_HalfRangeMultiplier => _EventValue_HalfRangeMultiplier;

        public virtual ImmutableArray<double> NumOutcomesWithLoyaltyEffectWeights => _NumOutcomesWithLoyaltyEffectWeights;

        public virtual int EventRelateFromTopNCharacters_Pivotal => _NumRelateFromTopNCharacters_Pivotal;

        public virtual int EventRelateFromTopNCharacters_NonPivotal => _NumRelateFromTopNCharacters_NonPivotal;

        /// <summary>
        /// This early table and the later one have the same key set, so any source and type pair
        /// found in one is also found in the other.
        /// </summary>
        public virtual IReadOnlyDictionary<(CardSource, CardType), ImmutableArray<double>> NumEffectWeightsByCardSourceAndType_Early => _NumEffectWeightsByCardSourceAndType_Early;

        public virtual IReadOnlyDictionary<(CardSource, CardType), ImmutableArray<double>> NumEffectWeightsByCardSourceAndType => _NumEffectWeightsByCardSourceAndType;

        public virtual ImmutableArray<double> ThreatValue_Base_ByDifficulty => _ThreatValue_Base_ByDifficulty;

        public virtual ImmutableArray<double> ThreatValue_CommonRatioPerTurn_ByDifficulty => _ThreatValue_CommonRatioPerTurn_ByDifficulty;

        public virtual double ThreatValue_HalfRangeMultiplier => _ThreatValue_HalfRangeMultiplier;

        public virtual IReadOnlyDictionary<CardType, double[]> ThreadDuplicateWeightsByCardType => _ThreadDuplicateWeightsByCardType;

        /// <summary>
        /// Its sources and the card types listed under each match the key pairs of both
        /// effect-weight tables, so any type drawn from here has a matching effect-weight entry.
        /// </summary>
        public virtual IReadOnlyDictionary<CardSource, ImmutableArray<Weighted<CardType>>> CardTypeWeightsBySource => _CardTypeWeightsBySource;

        public virtual double CardCostValue_HalfRangeMultiplier => _CardCostValue_HalfRangeMultiplier;

        public virtual ImmutableArray<double> PlanningCard_NumCostResourceTypeWeights => _PlanningCard_NumCostResourceTypeWeights;

        public virtual double ScalingFactorForNonGoldCosts => _ScalingFactorForNonGoldCosts;

        public virtual IReadOnlyDictionary<Resource, double> ResourceUnitValueBeforeScaling => _ResourceUnitValueBeforeScaling;

        public virtual IReadOnlyDictionary<Resource, double> ResourceGenerationUnitValue => _ResourceGenerationUnitValue;

        public virtual double ResourceGenerationNegativeValueMultiplier => _ResourceGenerationNegativeValueMultiplier;

        public virtual IReadOnlyDictionary<Resource, double> ResourceGenerationIfCharacterUnitValue => _ResourceGenerationIfCharacterUnitValue;

        public virtual IReadOnlyDictionary<Resource, double> ResourceGenerationIfUnitUnitValue => _ResourceGenerationIfUnitUnitValue;

        public virtual IReadOnlyDictionary<Resource, double> ResourceGenerationIfResourceLinked => _ResourceGenerationIfResourceLinked;

        public virtual double EntryPointValue => _EntryPointValue;

        public virtual double GenerateOneMoreOfFirstResourceValue => _GenerateOneMoreOfFirstResourceValue;

        public virtual double DealDamageToAllFriendlyUnitsValueMultiplier => _DealDamageToAllFriendlyUnitsValueMultiplier;

        public virtual ImmutableArray<double> CharacterMovementModifierValue => _CharacterMovementModifierValue;

        public virtual IReadOnlyDictionary<CardType, double> AtEndOfTurnColocatedUnitsHeal_Value_AmountMultiplier => _AtEndOfTurnColocatedUnitsHeal_Value_AmountMultiplier;

        public virtual IReadOnlyDictionary<CardType, double> HealResidentUnitDamageValueMultiplier => _HealResidentUnitDamageValueMultiplier;

        public virtual double ColocatedUnitsDealLessDamageAmountPower => _ColocatedUnitsDealLessDamageAmountPower;

        public virtual ImmutableArray<double> UnitMovementModifierValue => _UnitMovementModifierValue;

        public virtual double RepairLocationEffect_Value_AmountMultiplier => _RepairLocationEffect_Value_AmountMultiplier;

        public virtual double DiscardRandomCardValueMultiplier => _DiscardRandomCardValueMultiplier;

        public virtual double DealDamageToLocationValue_CardValueMultipler => _DealDamageToLocationValue_CardValueMultipler;

        public virtual double DealDamageToLocationValue_DamageAmountMultiplier => _DealDamageToLocationValue_DamageAmountMultiplier;

        public virtual double CanOnlyBePlacedOnResourceModifier => _CanOnlyBePlacedOnResourceModifier;

        public virtual double ChangeSpecificCardCost_Value_AmountMultiplier => _ChangeSpecificCardCost_Value_AmountMultiplier;

        public virtual double ThreatUnitHavingBriveEvaluationMultiplier => _ThreatUnitHavingBribeEvaluationMultiplier;

        public virtual double ThreatUnitHavingBribeEffectValue => _ThreatUnitHavingBribeEffectValue;

        public virtual double DependentCardProbabilityWhenOneCharacter => _DependentCardProbabilityWhenOneCharacter;

        public virtual double DependentCardProbabilityWhenMultipleCharacters => _DependentCardProbabilityWhenMultipleCharacters;

        public virtual double DiscardCardIfSpecificCharacterLeavesPlayValue => _DiscardCardIfSpecificCharacterLeavesPlayValue;

        public virtual double TradeAbilityEffect_TradeInEfficiency => _TradeAbilityEffect_TradeInEfficiency;

        public virtual double TradeAbilityEffect_BaseValue => _TradeAbilityEffect_BaseValue;

        public virtual double TradeAbilityEffect_OutputValueMultiplier => _TradeAbilityEffect_OutputValueMultiplier;

        public virtual double HealAllInLocation_ExpectedNumTargetUnits => _HealAllInLocation_ExpectedNumTargetUnits;

        public virtual double MaxLoyaltyEffectValueMultiplier => _MaxLoyaltyEffectValueMultiplier;

        public virtual double GlobalConditionValueMultiplier => _GlobalConditionValueMultiplier;

        public virtual ImmutableArray<double> LocationNumAccessDirectionsWeights => _LocationNumAccessDirectionsWeights;

        public virtual ImmutableArray<Weighted<Resource>> LocationCard_BaseResourceWeights => _LocationCard_BaseResourceWeights;

        public virtual ImmutableArray<int> LocationCard_EffectGenerationModeThresholds => _LocationCard_EffectGenerationModeThresholds;

        public virtual ImmutableArray<double> LocationCard_ProbGenerateSecondaryEffectsOnlyAtThreshold => _LocationCard_ProbGenerateSecondaryEffectsOnlyAtThreshold;

        public virtual double MilitaryStrengthValueMultiplier_CommonRatio => _MilitaryStrengthValueMultiplier_CommonRatio;

        public virtual ImmutableArray<Weighted<Resource>> MilitaryUnitCard_BaseResourceWeights => _MilitaryUnitCard_BaseResourceWeights;

        public virtual double LoyaltyEffectMinValueRatioMultiplier => _LoyaltyEffectMinValueRatioMultiplier;

        public virtual double LoyaltyEffectMaxValueRatioMultiplier => _LoyaltyEffectMaxValueRatioMultiplier;

        public virtual ImmutableArray<Weighted<Resource>> CharacterCard_BaseResourceWeights => _CharacterCard_BaseResourceWeights;

        public virtual ImmutableArray<Weighted<Resource>> ActionCard_BaseResourceWeights => _ActionCard_BaseResourceWeights;

        public virtual ImmutableArray<Weighted<Resource>> ConditionLocalCard_BaseResourceWeights => _ConditionLocalCard_BaseResourceWeights;

        public virtual ImmutableArray<Weighted<Resource>> ConditionGlobalCard_BaseResourceWeights => _ConditionGlobalCard_BaseResourceWeights;

        public virtual double ThreatUnitInitialPositionBaseWeight => _ThreatUnitInitialPositionBaseWeight;

        public virtual double ThreatUnitInitialPositionNextToPlayerLocationWeight => _ThreatUnitInitialPositionNextToPlayerLocationWeight;

        public virtual double ThreatUnitInitialPositionLinkedToLocationWeightMultiplier => _ThreatUnitInitialPositionLinkedToLocationWeightMultiplier;

        public virtual ImmutableArray<Weighted<Cards.Generation.Synthesis.ConditionPattern>> ThreatConditionRemovalWeights => _ThreatConditionRemovalWeights;

        public virtual ImmutableArray<Weighted<int>> ThreatConditionOnTimerTurnWeights => _ThreatConditionOnTimerTurnWeights;

        public virtual double ThreatConditionOngoingRemovableEffectsValueMultiplier => _ThreatConditionOngoingRemovableEffectsValueMultiplier;

        public virtual double ThreatConditionTimedRemovableEffectsValueMultiplierPerTurn => _ThreatConditionTimedRemovableEffectsValueMultiplierPerTurn;

        public virtual int NumFirstActTurns => _NumFirstActTurns;

        public virtual int NumMinNonFirstActTurns => _NumMinNonFirstActTurns;

        public virtual int NumMaxNonFirstActTurns => _NumMaxNonFirstActTurns;
        #endregion

        #region Constants

        // General board data
        private const int _BoardRows = 21;
        /// <summary>
        /// Rows and columns are equal, so the board is square and HomePosition uses the same index,
        /// 10, on both axes.
        /// </summary>
        private const int _BoardColumns = 21;

        // General core values
        private const int _NumCardsInitialHand = 2;

        /// <summary>
        /// Separate from the initial hand size above, which is 2.
        /// </summary>
        private const int _NumPlanningCards = 3;

        private const int _MaxCharacterLoyalty = 4;

        private static readonly ResourceAmount _StartingResources = new ResourceAmount(gold: 2, blue: 2, red: 1);

        /// <summary>
        /// Holds the same amounts as the starting resources, but as its own instance, so either can
        /// be retuned without changing the other.
        /// </summary>
        private static readonly ResourceAmount _StartingResourceGeneration = new ResourceAmount(gold: 2, blue: 2, red: 1);

        /// <summary>
        /// Evaluates to 12 at compile time.
        /// </summary>
        private const int _WinGameThreshold = 3 * 4;

        private const int _MinorWinTurnNumber = 43;

        // General utility value amounts
        private const double _MinCardValueInitialHand = 2.5;
        /// <summary>
        /// Together with the minimum of 2.5, this bounds a range of width 6.5; keep the minimum at
        /// or below this maximum.
        /// </summary>
        private const double _MaxCardValueInitialHand = 9.0;

        private const double _CardValueMaxResourceGenerationModifier = 1.0;

        /// <summary>
        /// One threshold per difficulty, falling from 14.5 in steps of 2.0 down to 8.5. The last
        /// level is 0.0 instead of continuing the step to 6.5.
        /// </summary>
        private static readonly ImmutableArray<double> _MaxValueThresholdForMidGame_ByDifficulty = ImmutableArray.ToImmutableArray([14.5, 12.5, 10.5, 8.5, 0.0]);

        // Story generation data
        private const int _MinimumTurnsUnsummarized = 2;

        /// <summary>
        /// With the first pivotal moment at turn 7 and the gap below, repeatedly adding the gap
        /// gives turns 7, 11, 15 and so on.
        /// </summary>
        private const int _TurnOfFirstPivotalMoment = 7;

        /// <summary>
        /// Must stay positive for the repeated addition above to move forward.
        /// </summary>
        private const int _NumTurnsBetweenPivotalMoments = 4;

        /// <summary>
        /// A mix of all story (summary) elements that have a particular character.
        /// The more recent one is, the more weight. Experimentally, 8 seems like good number.
        /// </summary>
        private const int _StoryCharacterSaliencyWindowSize = 8;

        /// <summary>
        /// Unlike its neighbours, this and the next two constants are public, so they can be read
        /// without the properties.
        /// </summary>
        public const int _NumFirstActTurns = 14;

        /// <summary>
        /// The minimum and the maximum below bound later acts to between 14 and 18 turns; keep the
        /// minimum at or below the maximum.
        /// </summary>
        public const int _NumMinNonFirstActTurns = 14;

        public const int _NumMaxNonFirstActTurns = 18;

        /// <summary>
        /// Equal to the threat half-range multiplier further down, but a separate constant, so
        /// changing one leaves the other as it is.
        /// </summary>
        private const double _EventValue_HalfRangeMultiplier = 0.3;

        /// <summary>
        /// Three relative weights totalling 10; read proportionally, the entries get 30%, 50% and
        /// 20%.
        /// </summary>
        private static readonly ImmutableArray<double> _NumOutcomesWithLoyaltyEffectWeights = ImmutableArray.ToImmutableArray([3.0, 5.0, 2.0]);

        /// <summary>
        /// Pivotal events draw from a smaller top group, 3, than non-pivotal ones, which use 5.
        /// </summary>
        private const int _NumRelateFromTopNCharacters_Pivotal = 3;

        private const int _NumRelateFromTopNCharacters_NonPivotal = 5;

        /// <summary>
        /// Keyed by card source and card type together. Pairs left out here, such as a
        /// starting-hand Unit or Location or a threat Character, have no entry, so the dictionary
        /// indexer throws KeyNotFoundException for them and TryGetValue returns false. Each array
        /// is a list of relative weights by position, and a leading 0.0 gives its slot no chance.
        /// For example, the starting-hand Action array 0, 2, 1 totals 3, so the second slot gets
        /// two thirds and the third one third.
        /// </summary>
        private static readonly FrozenDictionary<(CardSource, CardType), ImmutableArray<double>> _NumEffectWeightsByCardSourceAndType_Early = new Dictionary<(CardSource, CardType), ImmutableArray<double>>()
        {
            // Starting hand
            { (CardSource.StartingHand, CardType.Character), ImmutableArray.ToImmutableArray([1.0]) },
            { (CardSource.StartingHand, CardType.Action), ImmutableArray.ToImmutableArray([0.0, 2.0, 1.0]) },
            { (CardSource.StartingHand, CardType.LocalCondition), ImmutableArray.ToImmutableArray([0.0, 1.0]) },
            { (CardSource.StartingHand, CardType.GlobalCondition), ImmutableArray.ToImmutableArray([0.0, 1.0]) },

            // Reward
            { (CardSource.Reward, CardType.Character), ImmutableArray.ToImmutableArray([0.25, 0.75]) },
            { (CardSource.Reward, CardType.Unit), ImmutableArray.ToImmutableArray([0.0, 1.0]) },
            { (CardSource.Reward, CardType.Location), ImmutableArray.ToImmutableArray([0.0, 1.0]) },
            { (CardSource.Reward, CardType.Action), ImmutableArray.ToImmutableArray([0.0, 5.0, 3.0]) },
            { (CardSource.Reward, CardType.LocalCondition), ImmutableArray.ToImmutableArray([0.0, 1.0]) },
            { (CardSource.Reward, CardType.GlobalCondition), ImmutableArray.ToImmutableArray([0.0, 1.0]) },

            // Planning
            { (CardSource.Planning, CardType.Character), ImmutableArray.ToImmutableArray([1.0]) },
            { (CardSource.Planning, CardType.Unit), ImmutableArray.ToImmutableArray([0.0, 1.0]) },
            { (CardSource.Planning, CardType.Location), ImmutableArray.ToImmutableArray([0.0, 1.0]) },
            { (CardSource.Planning, CardType.Action), ImmutableArray.ToImmutableArray([0.0, 2.0, 1.0]) },
            { (CardSource.Planning, CardType.LocalCondition), ImmutableArray.ToImmutableArray([0.0, 1.0]) },
            { (CardSource.Planning, CardType.GlobalCondition), ImmutableArray.ToImmutableArray([0.0, 1.0]) },

            // Threat
            { (CardSource.Threat, CardType.Unit), ImmutableArray.ToImmutableArray([0.0, 1.0]) },
            { (CardSource.Threat, CardType.Action), ImmutableArray.ToImmutableArray([0.0, 2.0, 1.0]) },
            { (CardSource.Threat, CardType.LocalCondition), ImmutableArray.ToImmutableArray([0.0, 1.0]) },
            { (CardSource.Threat, CardType.GlobalCondition), ImmutableArray.ToImmutableArray([0.0, 1.0]) }
        }.ToFrozenDictionary();

        /// <summary>
        /// Same keys as the early table, but most arrays are longer and spread their weight further
        /// along. For example, a starting-hand Action goes from 0, 2, 1 early to 0, 2, 7, 1 here,
        /// where the third slot carries 7 of 10. A Character loses its single early slot and uses
        /// 2, 5, 3. Keep the key sets of the two tables identical when adding a pair.
        /// </summary>
        private static readonly FrozenDictionary<(CardSource, CardType), ImmutableArray<double>> _NumEffectWeightsByCardSourceAndType = new Dictionary<(CardSource, CardType), ImmutableArray<double>>()
        {
            // Starting hand
            { (CardSource.StartingHand, CardType.Character), ImmutableArray.ToImmutableArray([2.0, 5.0, 3.0]) },
            { (CardSource.StartingHand, CardType.Action), ImmutableArray.ToImmutableArray([0.0, 2.0, 7.0, 1.0]) },
            { (CardSource.StartingHand, CardType.LocalCondition), ImmutableArray.ToImmutableArray([0.0, 7.0, 3.0]) },
            { (CardSource.StartingHand, CardType.GlobalCondition), ImmutableArray.ToImmutableArray([0.0, 7.0, 3.0]) },

            // Reward
            { (CardSource.Reward, CardType.Character), ImmutableArray.ToImmutableArray([2.0, 5.0, 3.0]) },
            { (CardSource.Reward, CardType.Unit), ImmutableArray.ToImmutableArray([0.0, 2.0, 5.0, 3.0]) },
            { (CardSource.Reward, CardType.Location), ImmutableArray.ToImmutableArray([0.0, 5.0, 5.0]) },
            { (CardSource.Reward, CardType.Action), ImmutableArray.ToImmutableArray([0.0, 5.0, 3.0]) },
            { (CardSource.Reward, CardType.LocalCondition), ImmutableArray.ToImmutableArray([0.0, 2.0, 5.0, 3.0]) },
            { (CardSource.Reward, CardType.GlobalCondition), ImmutableArray.ToImmutableArray([0.0, 5.0, 3.0, 2.0]) },

            // Planning
            { (CardSource.Planning, CardType.Character), ImmutableArray.ToImmutableArray([2.0, 5.0, 3.0]) },
            { (CardSource.Planning, CardType.Unit), ImmutableArray.ToImmutableArray([0.0, 2.0, 5.0, 3.0]) },
            { (CardSource.Planning, CardType.Location), ImmutableArray.ToImmutableArray([0.0, 5.0, 5.0]) },
            { (CardSource.Planning, CardType.Action), ImmutableArray.ToImmutableArray([0.0, 2.0, 7.0, 1.0]) },
            { (CardSource.Planning, CardType.LocalCondition), ImmutableArray.ToImmutableArray([0.0, 7.0, 3.0]) },
            { (CardSource.Planning, CardType.GlobalCondition), ImmutableArray.ToImmutableArray([0.0, 7.0, 3.0]) },

            // Threat
            { (CardSource.Threat, CardType.Unit), ImmutableArray.ToImmutableArray([0.0, 2.0, 5.0, 3.0]) },
            { (CardSource.Threat, CardType.Action), ImmutableArray.ToImmutableArray([0.0, 5.0, 3.0]) },
            { (CardSource.Threat, CardType.LocalCondition), ImmutableArray.ToImmutableArray([0.0, 2.0, 5.0, 3.0]) },
            { (CardSource.Threat, CardType.GlobalCondition), ImmutableArray.ToImmutableArray([0.0, 5.0, 3.0, 2.0]) }
        }.ToFrozenDictionary();

        // Threat
        private static readonly ImmutableArray<double> _ThreatValue_Base_ByDifficulty = ImmutableArray.ToImmutableArray([-1.5, -1.75, -2.0, -2.25, -2.5]);

        /// <summary>
        /// Pairs by index with the base values above: the easiest entry couples -1.5 with 1.05 and
        /// the hardest couples -2.5 with 1.07. Both arrays step evenly, by -0.25 and 0.005.
        /// </summary>
        private static readonly ImmutableArray<double> _ThreatValue_CommonRatioPerTurn_ByDifficulty = ImmutableArray.ToImmutableArray([1.05, 1.055, 1.06, 1.065, 1.07]);

        /// <summary>
        /// Same 0.30 as the event half-range multiplier, kept as a separate constant.
        /// </summary>
        private const double _ThreatValue_HalfRangeMultiplier = 0.30;

        // Card generation
        private static readonly FrozenDictionary<CardType, double[]> _ThreadDuplicateWeightsByCardType = new Dictionary<CardType, double[]>()
        {
            { CardType.Character, [5.0, 3.0, 2.0] },
            { CardType.LocalCondition, [5.0, 5.0] }
        }.ToFrozenDictionary();

        /// <summary>
        /// Relative weights of card types per source. Starting hand totals 6, so Character takes
        /// half. Reward totals 32, with Character and Unit at 10 each. Planning totals 12, led by
        /// Location and Unit at 3 each. Threat totals 11, led by LocalCondition at 5. No source
        /// lists every type: starting hand has no Unit or Location, and threat has no Character. A
        /// type added here also needs entries in both effect-weight tables.
        /// </summary>
        private static readonly FrozenDictionary<CardSource, ImmutableArray<Weighted<CardType>>> _CardTypeWeightsBySource = new Dictionary<CardSource, ImmutableArray<Weighted<CardType>>>()
        {
            { CardSource.StartingHand, ImmutableArray.ToImmutableArray([
                new Weighted<CardType>(CardType.Character, 3.0),
                new Weighted<CardType>(CardType.Action, 1.0),
                new Weighted<CardType>(CardType.LocalCondition, 1.0),
                new Weighted<CardType>(CardType.GlobalCondition, 1.0)]) },
            { CardSource.Reward, ImmutableArray.ToImmutableArray([
                new Weighted<CardType>(CardType.Character, 10.0),
                new Weighted<CardType>(CardType.Unit, 10.0),
                new Weighted<CardType>(CardType.Location, 5.0),
                new Weighted<CardType>(CardType.Action, 3.0),
                new Weighted<CardType>(CardType.LocalCondition, 2.0),
                new Weighted<CardType>(CardType.GlobalCondition, 2.0)]) },
            { CardSource.Planning, ImmutableArray.ToImmutableArray([
                new Weighted<CardType>(CardType.Location, 3.0),
                new Weighted<CardType>(CardType.Unit, 3.0),
                new Weighted<CardType>(CardType.Character, 2.0),
                new Weighted<CardType>(CardType.Action, 2.0),
                new Weighted<CardType>(CardType.LocalCondition, 1.0),
                new Weighted<CardType>(CardType.GlobalCondition, 1.0)]) },
            { CardSource.Threat, ImmutableArray.ToImmutableArray([
                new Weighted<CardType>(CardType.LocalCondition, 5.0),
                new Weighted<CardType>(CardType.Unit, 3.0),
                new Weighted<CardType>(CardType.Action, 2.0),
                new Weighted<CardType>(CardType.GlobalCondition, 1.0)]) },
        }.ToFrozenDictionary();

        /// <summary>
        /// Set to 0.0, unlike the 0.3 half-range multipliers used for events and threats.
        /// </summary>
        private const double _CardCostValue_HalfRangeMultiplier = 0.0;

        /// <summary>
        /// Two equal weights, so either option is equally likely.
        /// </summary>
        private readonly ImmutableArray<double> _PlanningCard_NumCostResourceTypeWeights = [1.0, 1.0];

        /// <summary>
        /// As a multiplicative factor, 1.0 leaves non-gold costs at their unscaled unit values from
        /// the table below.
        /// </summary>
        private const double _ScalingFactorForNonGoldCosts = 1.0;

        /// <summary>
        /// Gold is the unit at 1.0, and Supplies and Influence are each worth 1.25 times Gold. The
        /// same 1.25 ratio holds in the next four resource tables.
        /// </summary>
        private static readonly FrozenDictionary<Resource, double> _ResourceUnitValueBeforeScaling = new Dictionary<Resource, double>()
        {
            { Resource.Gold, 1.0 },
            { Resource.Supplies, 1.25 },
            { Resource.Influence, 1.25 }
        }.ToFrozenDictionary();

        /// <summary>
        /// Supplies and Influence are 7.2 × 1.25 = 9.0, keeping the 1.25 ratio to Gold.
        /// </summary>
        private static readonly FrozenDictionary<Resource, double> _ResourceGenerationUnitValue = new Dictionary<Resource, double>()
        {
            { Resource.Gold, 7.2 },
            { Resource.Supplies, 9.0 },
            { Resource.Influence, 9.0 }
        }.ToFrozenDictionary();

        /// <summary>
        /// Also 1.25, but a separate constant from the resource ratios, so it can be tuned on its
        /// own.
        /// </summary>
        private const double _ResourceGenerationNegativeValueMultiplier = 1.25;

        /// <summary>
        /// Gold 4.0 times 1.25 gives the 5.0 for the other two resources.
        /// </summary>
        private static readonly FrozenDictionary<Resource, double> _ResourceGenerationIfCharacterUnitValue = new Dictionary<Resource, double>()
        {
            { Resource.Gold, 4.0 },
            { Resource.Supplies, 5.0 },
            { Resource.Influence, 5.0 }
        }.ToFrozenDictionary();

        /// <summary>
        /// Gold 5.6 times 1.25 gives 7.0. This table holds the same numbers as the resource-linked
        /// table below, but is kept separately.
        /// </summary>
        private static readonly FrozenDictionary<Resource, double> _ResourceGenerationIfUnitUnitValue = new Dictionary<Resource, double>()
        {
            { Resource.Gold, 5.6 },
            { Resource.Supplies, 7.0 },
            { Resource.Influence, 7.0 }
        }.ToFrozenDictionary();

        /// <summary>
        /// Same values as the unit table above; changing one does not change the other.
        /// </summary>
        private static readonly FrozenDictionary<Resource, double> _ResourceGenerationIfResourceLinked = new Dictionary<Resource, double>()
        {
            { Resource.Gold, 5.6 },
            { Resource.Supplies, 7.0 },
            { Resource.Influence, 7.0 }
        }.ToFrozenDictionary();

        /// <summary>
        /// A flat value, not a multiplier.
        /// </summary>
        private const double _EntryPointValue = 3.0;

        /// <summary>
        /// Larger than any single entry in the resource generation tables, which top out at 9.0.
        /// </summary>
        private const double _GenerateOneMoreOfFirstResourceValue = 13.0;

        private const double _DealDamageToAllFriendlyUnitsValueMultiplier = 1.5;

        /// <summary>
        /// Two entries, 0.0 and 3.0. The unit movement array below has the same shape, with 4.0 in
        /// place of 3.0.
        /// </summary>
        private static readonly ImmutableArray<double> _CharacterMovementModifierValue = ImmutableArray.ToImmutableArray([0.0, 3.0]);

        /// <summary>
        /// Unit, Character and LocalCondition share 4.25, while Location gets 6.0. Other card types
        /// have no key, so the indexer throws for them.
        /// </summary>
        private static readonly FrozenDictionary<CardType, double> _AtEndOfTurnColocatedUnitsHeal_Value_AmountMultiplier = new Dictionary<CardType, double>()
        {
            { CardType.Unit, 4.25 },
            { CardType.Character, 4.25 },
            { CardType.LocalCondition, 4.25 },
            { CardType.Location, 6.0 }
        }.ToFrozenDictionary();

        /// <summary>
        /// Unlike the table above, this one has no Character key, and Location's 4.25 equals the
        /// top value of the table above.
        /// </summary>
        private static readonly FrozenDictionary<CardType, double> _HealResidentUnitDamageValueMultiplier = new Dictionary<CardType, double>()
        {
            { CardType.Unit, 3.0 },
            { CardType.LocalCondition, 3.0 },
            { CardType.Location, 4.25 }
        }.ToFrozenDictionary();

        /// <summary>
        /// Named as a power rather than a multiplier.
        /// </summary>
        private const double _ColocatedUnitsDealLessDamageAmountPower = 1.30;

        /// <summary>
        /// Same two-entry shape as the character movement array, with a larger second value of 4.0.
        /// </summary>
        private static readonly ImmutableArray<double> _UnitMovementModifierValue = ImmutableArray.ToImmutableArray([0.0, 4.0]);

        private const double _RepairLocationEffect_Value_AmountMultiplier = 1.0;

        /// <summary>
        /// Negative, unlike most multipliers in this region. The damage-to-location pair and the
        /// placement modifier that follow are negative too.
        /// </summary>
        private const double _DiscardRandomCardValueMultiplier = -1.0;

        /// <summary>
        /// The card-value and damage-amount multipliers are separate, at -0.25 and -1.0.
        /// </summary>
        private const double _DealDamageToLocationValue_CardValueMultipler = -0.25;
        private const double _DealDamageToLocationValue_DamageAmountMultiplier = -1.0;

        private const double _CanOnlyBePlacedOnResourceModifier = -2.0;

        /// <summary>
        /// A multiplier below 1.0.
        /// </summary>
        private const double _ChangeSpecificCardCost_Value_AmountMultiplier = 0.75;

        /// <summary>
        /// The property exposing this field has a differently spelled name, so search for the field
        /// name when tracing it.
        /// </summary>
        private const double _ThreatUnitHavingBribeEvaluationMultiplier = 1.75;
        private const double _ThreatUnitHavingBribeEffectValue = 1.0;

        /// <summary>
        /// The probability doubles, from 0.20 here to 0.40, when several characters are involved.
        /// </summary>
        private const double _DependentCardProbabilityWhenOneCharacter = 0.20;
        private const double _DependentCardProbabilityWhenMultipleCharacters = 0.40;
        /// <summary>
        /// Negative, like the other discard value above.
        /// </summary>
        private const double _DiscardCardIfSpecificCharacterLeavesPlayValue = -1.0;

        /// <summary>
        /// The three trade ability values are an efficiency of 1.5, a base value of 1.0 and an
        /// output multiplier of 0.5.
        /// </summary>
        private const double _TradeAbilityEffect_TradeInEfficiency = 1.5;
        private const double _TradeAbilityEffect_BaseValue = 1.0;
        private const double _TradeAbilityEffect_OutputValueMultiplier = 0.5;

        /// <summary>
        /// A fractional expected count rather than an integer, so it can scale values directly.
        /// </summary>
        private const double _HealAllInLocation_ExpectedNumTargetUnits = 2.5;

        private const double _MaxLoyaltyEffectValueMultiplier = 0.5;

        /// <summary>
        /// Applies only to global conditions, which are otherwise weighted by the tables above.
        /// </summary>
        private const double _GlobalConditionValueMultiplier = 1.5;

        /// <summary>
        /// Four relative weights totalling 10, so the third slot, at 4.0, is the most likely at
        /// 40%.
        /// </summary>
        private static readonly ImmutableArray<double> _LocationNumAccessDirectionsWeights = ImmutableArray.ToImmutableArray([1.0, 3.0, 4.0, 2.0]);

        /// <summary>
        /// Weights total 1.0; Gold dominates at 0.80. The military and character tables below each
        /// favour a different resource at the same 0.80.
        /// </summary>
        private static readonly ImmutableArray<Weighted<Resource>> _LocationCard_BaseResourceWeights = ImmutableArray.ToImmutableArray([
            new Weighted<Resource>(Resource.Gold, 0.80),
            new Weighted<Resource>(Resource.Supplies, 0.10),
            new Weighted<Resource>(Resource.Influence, 0.10)]);

        /// <summary>
        /// Has four entries, like the probability array below, which pairs with it by index; keep
        /// both the same length.
        /// </summary>
        private static readonly ImmutableArray<int> _LocationCard_EffectGenerationModeThresholds = ImmutableArray.ToImmutableArray([0, 6, 8, 10]);

        /// <summary>
        /// Rises from 0.0 at the first threshold to 1.0 at the last, for example 0.33 at the
        /// threshold of 6 and 0.66 at 8.
        /// </summary>
        private static readonly ImmutableArray<double> _LocationCard_ProbGenerateSecondaryEffectsOnlyAtThreshold = ImmutableArray.ToImmutableArray([0.0, 0.33, 0.66, 1.0]);

        /// <summary>
        /// A ratio just above 1.0, the same as the easiest threat ratio per turn.
        /// </summary>
        private const double _MilitaryStrengthValueMultiplier_CommonRatio = 1.05;

        /// <summary>
        /// Supplies carries 0.80 here, where locations favour Gold and characters favour Influence.
        /// </summary>
        private static readonly ImmutableArray<Weighted<Resource>> _MilitaryUnitCard_BaseResourceWeights = ImmutableArray.ToImmutableArray([
            new Weighted<Resource>(Resource.Gold, 0.10),
            new Weighted<Resource>(Resource.Supplies, 0.80),
            new Weighted<Resource>(Resource.Influence, 0.10)]);

        /// <summary>
        /// The minimum ratio multiplier, 0.25, is half the maximum, 0.5; keep the minimum at or
        /// below the maximum.
        /// </summary>
        private const double _LoyaltyEffectMinValueRatioMultiplier = 0.25;
        private const double _LoyaltyEffectMaxValueRatioMultiplier = 0.5;

        /// <summary>
        /// Influence carries 0.80 here.
        /// </summary>
        private static readonly ImmutableArray<Weighted<Resource>> _CharacterCard_BaseResourceWeights = ImmutableArray.ToImmutableArray([
            new Weighted<Resource>(Resource.Gold, 0.10),
            new Weighted<Resource>(Resource.Supplies, 0.10),
            new Weighted<Resource>(Resource.Influence, 0.80)]);

        /// <summary>
        /// Equal weights give each resource the same chance. The two condition tables below repeat
        /// this split.
        /// </summary>
        private static readonly ImmutableArray<Weighted<Resource>> _ActionCard_BaseResourceWeights = ImmutableArray.ToImmutableArray([
            new Weighted<Resource>(Resource.Gold, 0.33),
            new Weighted<Resource>(Resource.Supplies, 0.33),
            new Weighted<Resource>(Resource.Influence, 0.33)]);

        private static readonly ImmutableArray<Weighted<Resource>> _ConditionLocalCard_BaseResourceWeights = ImmutableArray.ToImmutableArray([
            new Weighted<Resource>(Resource.Gold, 0.33),
            new Weighted<Resource>(Resource.Supplies, 0.33),
            new Weighted<Resource>(Resource.Influence, 0.33)]);

        private static readonly ImmutableArray<Weighted<Resource>> _ConditionGlobalCard_BaseResourceWeights = ImmutableArray.ToImmutableArray([
            new Weighted<Resource>(Resource.Gold, 0.33),
            new Weighted<Resource>(Resource.Supplies, 0.33),
            new Weighted<Resource>(Resource.Influence, 0.33)]);

        /// <summary>
        /// The base weight is 1.0. Next to a player location the weight is 2.0, and being linked to
        /// a location applies a factor of 2.0.
        /// </summary>
        private const double _ThreatUnitInitialPositionBaseWeight = 1.0;
        private const double _ThreatUnitInitialPositionNextToPlayerLocationWeight = 2.0;
        private const double _ThreatUnitInitialPositionLinkedToLocationWeightMultiplier = 2.0;

        /// <summary>
        /// Three equal weights, so each condition pattern is drawn one third of the time if the
        /// weights are read proportionally.
        /// </summary>
        private static readonly ImmutableArray<Weighted<Cards.Generation.Synthesis.ConditionPattern>> _ThreatConditionRemovalWeights = ImmutableArray.ToImmutableArray([
            new Weighted<Cards.Generation.Synthesis.ConditionPattern>(Cards.Generation.Synthesis.ConditionPattern.Ongoing, 1.0),
            new Weighted<Cards.Generation.Synthesis.ConditionPattern>(Cards.Generation.Synthesis.ConditionPattern.OngoingRemovable, 1.0),
            new Weighted<Cards.Generation.Synthesis.ConditionPattern>(Cards.Generation.Synthesis.ConditionPattern.TimedRemovable, 1.0)]);

        /// <summary>
        /// Timer lengths of 2 and 3 turns carry equal weight, so each is chosen half the time when
        /// read proportionally.
        /// </summary>
        private static readonly ImmutableArray<Weighted<int>> _ThreatConditionOnTimerTurnWeights = ImmutableArray.ToImmutableArray([
            new Weighted<int>(2, 1.0),
            new Weighted<int>(3, 1.0)]);

        /// <summary>
        /// Applies to the ongoing removable pattern; the timed removable pattern uses the per-turn
        /// multiplier below instead.
        /// </summary>
        private const double _ThreatConditionOngoingRemovableEffectsValueMultiplier = 1.25;

        /// <summary>
        /// Given per turn, unlike the flat multiplier above.
        /// </summary>
        private const double _ThreatConditionTimedRemovableEffectsValueMultiplierPerTurn = 0.5;

        #endregion // Constants
    }
}
