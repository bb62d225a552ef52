/*
 * Builds every card the game generates: the starting home location, threat cards, and the player's
 * planning cards, each aimed at a requested value range. A public entry point asks a card-type
 * sequencer for a type, skips types that already failed, and calls SynthesizeCardOfType. That
 * method picks an effect count from weights and hands off to a per-type builder, which asks the
 * effect synthesis service for effects and returns null when the result falls outside the range,
 * so the caller retries with another count or type. Player cards end in FinishPlanningCard, which
 * attaches a dependency effect, prices the card in resources and applies structure and property
 * modifiers. Randomness is an immutable value threaded through every call, so each caller must
 * carry on with the random that comes back.
 */
using Telmetra.Thronedream.Core;
using static Telmetra.Thronedream.Core.CardType;
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Locations.Effects;
using Telmetra.Thronedream.Model.Resources.Effects;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Thronedream.Utility;
using Telmetra.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis.Dependency;
using Telmetra.Thronedream.Model.Events;

namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis
{
    /// <summary>
    /// Tuning comes from the injected console-variable objects below, read through .Value each time
    /// a card is built, so a changed variable takes effect on the next synthesis without rebuilding
    /// the service.
    /// </summary>
    internal class CardSynthesisService : ICardSynthesisService
    {
        #region Console Variables
        [ConsoleVar("CardGeneration_PlayerUnit_PipelineSelection", 1, "Selects the unit generation pipeline to use. 0 = Old, 1 = New")]
        public class UnitGenerationPipelineSelection : ConsoleVariableInt
        {
            public UnitGenerationPipelineSelection() : base() { }
        }

        /// <summary>
        /// This and the next three variables combine only in SynthesizeUnitCard_Player_New, and
        /// only once the rolled unit value is above 5. With the defaults and a value of 10, effects
        /// get (10 - 4) * 0.2 = 1.2 as a minimum and min((10 - 4) * 1, 10 * 0.6) = 6 as a maximum.
        /// </summary>
        [ConsoleVar("CardGeneration_PlayerUnit_MinimumValueBeforeEffects", 4f, "The minimum value of a unit before effects are added. Applies only to the NEW pipeline.")]
        public class UnitGenerationMinimumValueBeforeEffects : ConsoleVariableFloat
        {
            public UnitGenerationMinimumValueBeforeEffects() : base() { }
        }

        [ConsoleVar("CardGeneration_PlayerUnit_MinimumEffectsValueMultiplier", 0.2f, "The minimum value of effects is this multiplier of (the unit value - the minimum value of a unit before effects are added). Applies only to the NEW pipeline.")]
        public class UnitGenerationMinimumEffectsValueMultiplier : ConsoleVariableFloat
        {
            public UnitGenerationMinimumEffectsValueMultiplier() : base() { }
        }

        [ConsoleVar("CardGeneration_PlayerUnit_MaximumEffectsValueMultiplier", 1f, "The maximum value of effects is this multiplier of (the unit value - the minimum value of a unit before effects are added). Applies only to the NEW pipeline.")]
        public class UnitGenerationMaximumEffectsValueMultiplier : ConsoleVariableFloat
        {
            public UnitGenerationMaximumEffectsValueMultiplier() : base() { }
        }

        [ConsoleVar("CardGeneration_PlayerUnit_MaximumEffectsValueCapMultiplier", 0.6f, "The maximum value of effects is capped at this multiplier of the unit value. Applies only to the NEW pipeline.")]
        public class UnitGenerationMaximumEffectsValueCapMultiplier : ConsoleVariableFloat
        {
            public UnitGenerationMaximumEffectsValueCapMultiplier() : base() { }
        }

        /// <summary>
        /// The local, global and location multipliers work in two steps. The builder divides the
        /// requested range by the multiplier before making effects, and FinishPlanningCard
        /// multiplies the effect value back when pricing. With 1.25, a request of 10 looks for
        /// effects worth about 8, and the card is then priced at about 10.
        /// </summary>
        [ConsoleVar("CardGeneration_PlayerLocalCondition_ValueMultiplier", 1.25f, "The value / cost of local conditions is multiplied by this number")]
        public class LocalConditionGeneration_ValueMultiplierConsoleVar : ConsoleVariableFloat
        {
            public LocalConditionGeneration_ValueMultiplierConsoleVar() : base() { }
        }

        [ConsoleVar("CardGeneration_PlayerGlobalCondition_ValueMultiplier", 1f, "The value / cost of global conditions is multiplied by this number")]
        public class GlobalConditionGeneration_ValueMultiplierConsoleVar : ConsoleVariableFloat
        {
            public GlobalConditionGeneration_ValueMultiplierConsoleVar() : base() { }
        }

        [ConsoleVar("CardGeneration_PlayerLocation_ValueMultiplier", 1f, "The value / cost of locations is multiplied by this number")]
        public class LocationGeneration_ValueMultiplierConsoleVar : ConsoleVariableFloat
        {
            public LocationGeneration_ValueMultiplierConsoleVar() : base() { }
        }

        /// <summary>
        /// Scales the per-threshold chance, read in SynthesizeLocationCard, that a location skips
        /// its primary effect and gets only secondary effects.
        /// </summary>
        [ConsoleVar("CardGeneration_PlayerLocation_HigherCostHaveLessResourceGenBias", 0.5f, "At higher cost, locations have a bias where they will have less resource generating effects. 0 removes this bias.")]
        public class LocationGeneration_ProbGenerateSecondaryEffectsOnlyMultiplierConsoleVar : ConsoleVariableFloat
        {
            public LocationGeneration_ProbGenerateSecondaryEffectsOnlyMultiplierConsoleVar() : base() { }
        }

        /// <summary>
        /// Read in SynthesizeLocationCard as LinkCost * (links - 1). With the default of 1, a
        /// three-way location spends 2 of its value budget on links, and that 2 is also passed on
        /// as accrued value when the card is priced.
        /// </summary>
        [ConsoleVar("CardGeneration_PlayerLocation_ValueOfLink", 1f, "The value / cost of each additional link after the first")]
        public class LocationGeneration_LinkCostConsoleVar : ConsoleVariableFloat
        {
            public LocationGeneration_LinkCostConsoleVar() : base() { }
        }

        /// <summary>
        /// Used in FinishPlanningCard as Base + round(Ratio * cost.ConvertedTotal). With defaults 8
        /// and 0.5 and a cost converting to 6, the location gets 8 + 3 = 11 structure, before any
        /// property-modifying effect changes it.
        /// </summary>
        [ConsoleVar("CardGeneration_PlayerLocation_BaseStructure", 8, "The base structure of a location card, before its cost is taken into account")]
        public class LocationGeneration_BaseStrengthConsoleVar : ConsoleVariableInt
        {
            public LocationGeneration_BaseStrengthConsoleVar() : base() { }
        }

        [ConsoleVar("CardGeneration_PlayerLocation_StructureToCostRatio", 0.5f, "A location's structure is this value multiplied by its cost + CardGeneration_PlayerLocation_BaseStructure.")]
        public class LocationGeneration_StrengthCostMultiplierConsoleVar : ConsoleVariableFloat
        {
            public LocationGeneration_StrengthCostMultiplierConsoleVar() : base() { }
        }

        /// <summary>
        /// GetCost computes (X - turn + 1) / X with floating-point division. With X = 6 the chance
        /// is 1 on turn 1, 0.5 on turn 4 and 0 from turn 7. With X = 0 and a turn of 1 or more, the
        /// ratio is NaN or negative infinity, so the positive check fails and nothing changes.
        /// </summary>
        [ConsoleVar("CardGeneration_Cost_LessRandomNumTurns", 6, "If 0, has no effect. Otherwise, there is an (X - Turn + 1) / X chance that the cost of locations/units/characters skews more heavily towards their associated resource")]
        public class CostLessRandomNumTurnsConsoleVar : ConsoleVariableInt
        {
            public CostLessRandomNumTurnsConsoleVar() : base() { }
        }

        /// <summary>
        /// Subtracted after the location multiplier in GetCost. A location whose priced value drops
        /// to zero or below costs nothing.
        /// </summary>
        [ConsoleVar("CardGeneration_PlayerLocation_FlatCostReduction", 2f, "A location card's cost is reduced by this amount.")]
        public class LocationGeneration_FlatCostReductionConsoleVar : ConsoleVariableFloat
        {
            public LocationGeneration_FlatCostReductionConsoleVar() : base() { }
        }

        /// <summary>
        /// With the default exponent 0, Math.Pow returns 1 for any base, so player card ranges are
        /// left unscaled.
        /// </summary>
        [ConsoleVar("CardGeneration_NonLocationPlayerCardScalingBasedOnResourceGeneration", 0f, "The value of non-location player cards is multiplied by (RPT - InitialRPT) ^ X.")]
        public class NonLocationPlayerCardScalingBasedOnResourceGenerationConsoleVar : ConsoleVariableFloat
        {
            public NonLocationPlayerCardScalingBasedOnResourceGenerationConsoleVar() : base() { }
        }
        #endregion


        #region Internal Members
        /// <summary>
        /// Supplies the effect-count weights, resource weights, loyalty ratios, location thresholds
        /// and cost spread that the builders read.
        /// </summary>
        private readonly IGameParameters GameParameters;
        private readonly IProbabilityService ProbabilityService;
        /// <summary>
        /// Every builder except the home card and threat conditions gets its effects from this
        /// service. It is given a location tag, a value range, accrued value, an optional range
        /// rule and an optional continuation.
        /// </summary>
        private readonly IEffectSynthesisService EffectSynthesisService;
        private readonly IEffectService EffectService;
        private readonly IResourceValuator ResourceValuator;
        private readonly IResourceService ResourceService;
        private readonly IUnitService UnitService;
        /// <summary>
        /// Builds threat local and global condition cards. It takes and returns randomness through
        /// the GameState instead of a separate random value.
        /// </summary>
        private readonly IThreatConditionCardSynthesisService ThreatConditionCardSynthesisService;
        private readonly IZoneService ZoneService;
        private readonly IBoardService BoardService;
        /// <summary>
        /// Serves two purposes: it decides whether any player location can take a local condition,
        /// and it adds the dependency effect and ID to each finished planning card.
        /// </summary>
        private readonly CardDependencyService CardDependencyDeterminer;
        /// <summary>
        /// Receives a text summary of the value split of each threat unit or threat action card
        /// that succeeds.
        /// </summary>
        private readonly ThreatService.LastThreatCardValueStat LastThreatCardValueStat;

        private readonly UnitGenerationPipelineSelection UnitGenerationPipelineSelectionVar;
        private readonly UnitGenerationMinimumValueBeforeEffects UnitGenerationMinimumValueBeforeEffectsVar;
        private readonly UnitGenerationMinimumEffectsValueMultiplier UnitGenerationMinimumEffectsValueMultiplierVar;
        private readonly UnitGenerationMaximumEffectsValueMultiplier UnitGenerationMaximumEffectsValueMultiplierVar;
        private readonly UnitGenerationMaximumEffectsValueCapMultiplier UnitGenerationMaximumEffectsValueCapMultiplierVar;
        private readonly LocalConditionGeneration_ValueMultiplierConsoleVar Balancing_LocalConditionValueMultiplier;
        private readonly GlobalConditionGeneration_ValueMultiplierConsoleVar Balancing_GlobalConditionValueMultiplier;
        private readonly LocationGeneration_ValueMultiplierConsoleVar Balancing_LocationValueMultiplier;
        private readonly LocationGeneration_ProbGenerateSecondaryEffectsOnlyMultiplierConsoleVar LocationGeneration_ProbGenerateSecondaryEffectsOnlyMultiplier;
        private readonly LocationGeneration_LinkCostConsoleVar LocationGeneration_LinkCost;
        private readonly LocationGeneration_BaseStrengthConsoleVar LocationGeneration_BaseStrength;
        private readonly LocationGeneration_StrengthCostMultiplierConsoleVar LocationGeneration_StrengthCostMultiplier;
        private readonly CostLessRandomNumTurnsConsoleVar CostLessRandomNumTurns;
        private readonly LocationGeneration_FlatCostReductionConsoleVar LocationGeneration_FlatCostReduction;
        private readonly NonLocationPlayerCardScalingBasedOnResourceGenerationConsoleVar NonLocationPlayerCardScalingBasedOnResourceGeneration;
        /// <summary>
        /// Supplies per-turn weights for how many copies of a threat unit or local condition to
        /// make. Weight index i stands for i + 1 copies.
        /// </summary>
        private readonly ThreatDuplicateWeightsLookupTable ThreatDuplicateWeightsLookupTable;

        /// <summary>
        /// The two sequencers and the two rules that need game parameters are built in the
        /// constructor. The two rules without arguments are built at field initialisation.
        /// </summary>
        private readonly PlanningCardTypeSequencer PlanningCardTypeSequencer;
        private readonly ThreatCardTypeSequencer ThreatCardTypeSequencer;
        private readonly PlanningLocationCardFirstEffectOfMultipleValueRangeRule PlanningLocationCardFirstEffectOfMultipleValueRangeRule;
        private readonly CharacterNonLoyaltyEffectsValueRangeRule CharacterNonLoyaltyEffectsValueRangeRule;
        private readonly EqualValueRangeRule EqualValueRangeRule = new EqualValueRangeRule();
        private readonly NonSkewedCardValueRangeRule NonSkewedCardValueRangeRule = new NonSkewedCardValueRangeRule();
        #endregion

        #region Constructor

        /// <summary>
        /// Stores the injected services and console variables, then builds the sequencers and
        /// parameter-bound value rules. The threat sequencer is the only one that receives the
        /// pivotal-turn identifier, and that identifier is not kept in a field.
        /// </summary>
        public CardSynthesisService(
            IGameParameters gameParameters,
            IProbabilityService probabilityService,
            IEffectSynthesisService effectSynthesisService,
            IEffectService effectService,
            IResourceValuator resourceValuator,
            IResourceService resourceService,
            IUnitService unitService,
            IThreatConditionCardSynthesisService threatConditionCardSynthesisService,
            IZoneService zoneService,
            IBoardService boardService,
            PivotalTurnsIdentifier pivotalTurnsIdentifier,
            CardDependencyService cardDependencyDeterminer,
            ThreatService.LastThreatCardValueStat lastThreatCardValueStat,

            UnitGenerationPipelineSelection unitGenerationPipelineSelection,
            UnitGenerationMinimumValueBeforeEffects unitGenerationMinimumValueBeforeEffects,
            UnitGenerationMinimumEffectsValueMultiplier unitGenerationMinimumEffectsValueMultiplier,
            UnitGenerationMaximumEffectsValueMultiplier unitGenerationMaximumEffectsValueMultiplier,
            UnitGenerationMaximumEffectsValueCapMultiplier unitGenerationMaximumEffectsValueCapMultiplier,
            LocalConditionGeneration_ValueMultiplierConsoleVar balancing_LocalConditionValueMultiplier,
            GlobalConditionGeneration_ValueMultiplierConsoleVar balancing_GlobalConditionValueMultiplier,
            LocationGeneration_ValueMultiplierConsoleVar balancing_LocationValueMultiplier,
            LocationGeneration_ProbGenerateSecondaryEffectsOnlyMultiplierConsoleVar locationGeneration_ProbGenerateSecondaryEffectsOnlyMultiplier,
            LocationGeneration_LinkCostConsoleVar locationGeneration_LinkCost,
            LocationGeneration_BaseStrengthConsoleVar locationGeneration_BaseStrength,
            LocationGeneration_StrengthCostMultiplierConsoleVar locationGeneration_StrengthCostMultiplier,
            CostLessRandomNumTurnsConsoleVar costLessRandomNumTurns,
            LocationGeneration_FlatCostReductionConsoleVar locationGeneration_FlatCostReduction,
            NonLocationPlayerCardScalingBasedOnResourceGenerationConsoleVar nonLocationPlayerCardScalingBasedOnResourceGeneration,
            ThreatDuplicateWeightsLookupTable threatDuplicateWeightsLookupTable)
        {

            GameParameters = gameParameters;
            ProbabilityService = probabilityService;
            EffectSynthesisService = effectSynthesisService;
            EffectService = effectService;
            ResourceValuator = resourceValuator;
            ResourceService = resourceService;
            UnitService = unitService;
            ThreatConditionCardSynthesisService = threatConditionCardSynthesisService;
            ZoneService = zoneService;
            BoardService = boardService;
            CardDependencyDeterminer = cardDependencyDeterminer;
            LastThreatCardValueStat = lastThreatCardValueStat;

            UnitGenerationPipelineSelectionVar = unitGenerationPipelineSelection;
            UnitGenerationMinimumValueBeforeEffectsVar = unitGenerationMinimumValueBeforeEffects;
            UnitGenerationMinimumEffectsValueMultiplierVar = unitGenerationMinimumEffectsValueMultiplier;
            UnitGenerationMaximumEffectsValueMultiplierVar = unitGenerationMaximumEffectsValueMultiplier;
            UnitGenerationMaximumEffectsValueCapMultiplierVar = unitGenerationMaximumEffectsValueCapMultiplier;
            Balancing_LocalConditionValueMultiplier = balancing_LocalConditionValueMultiplier;
            Balancing_GlobalConditionValueMultiplier = balancing_GlobalConditionValueMultiplier;
            Balancing_LocationValueMultiplier = balancing_LocationValueMultiplier;
            LocationGeneration_ProbGenerateSecondaryEffectsOnlyMultiplier = locationGeneration_ProbGenerateSecondaryEffectsOnlyMultiplier;
            LocationGeneration_BaseStrength = locationGeneration_BaseStrength;
            LocationGeneration_StrengthCostMultiplier = locationGeneration_StrengthCostMultiplier;
            CostLessRandomNumTurns = costLessRandomNumTurns;
            LocationGeneration_FlatCostReduction = locationGeneration_FlatCostReduction;
            NonLocationPlayerCardScalingBasedOnResourceGeneration = nonLocationPlayerCardScalingBasedOnResourceGeneration;
            ThreatDuplicateWeightsLookupTable = threatDuplicateWeightsLookupTable;

            PlanningLocationCardFirstEffectOfMultipleValueRangeRule = new PlanningLocationCardFirstEffectOfMultipleValueRangeRule(GameParameters);
            PlanningCardTypeSequencer = new PlanningCardTypeSequencer(GameParameters, ProbabilityService);
            ThreatCardTypeSequencer = new ThreatCardTypeSequencer(GameParameters, ProbabilityService, pivotalTurnsIdentifier);
            CharacterNonLoyaltyEffectsValueRangeRule = new CharacterNonLoyaltyEffectsValueRangeRule(GameParameters);
            LocationGeneration_LinkCost = locationGeneration_LinkCost;
        }

        #endregion

        #region Synthesis Methods

        /// <summary>
        /// The home card is built straight from game parameters and one random draw. It skips
        /// effect synthesis, cost rolling and FinishPlanningCard, so it carries no dependency ID
        /// and no rolled cost.
        /// </summary>
        public (Card initialCard, ImmutableRandom random) SynthesizeInitialCardInPlay(ImmutableRandom random)
        {
            // The draw picks which single side stays closed: 0 closes North, 1 East, 2 South and
            // anything else West. The home card therefore always opens exactly three sides.
            var numLinks = random.Next(4, ref random);
            var accessDirection = numLinks == 0 ? (AccessDirectionFlags.East | AccessDirectionFlags.South | AccessDirectionFlags.West) :
                numLinks == 1 ? (AccessDirectionFlags.North | AccessDirectionFlags.South | AccessDirectionFlags.West) :
                numLinks == 2 ? (AccessDirectionFlags.North | AccessDirectionFlags.East | AccessDirectionFlags.West) :
                         /* 3 */ (AccessDirectionFlags.North | AccessDirectionFlags.East | AccessDirectionFlags.South);

            // The home location yields the starting per-turn amount of each of the three resources
            // and is marked as an entry point.
            var effects = ImmutableArray.ToImmutableArray(new IEffect[] {
                new ResourcePerTurnEffect(Resource.Gold, GameParameters.StartingResourceGeneration.GetAmount(Resource.Gold), 0),
                new ResourcePerTurnEffect(Resource.Supplies, GameParameters.StartingResourceGeneration.GetAmount(Resource.Supplies), 0),
                new ResourcePerTurnEffect(Resource.Influence, GameParameters.StartingResourceGeneration.GetAmount(Resource.Influence), 0),
                new EntryPointEffect(true, 0),
            });

            // The card gets a fixed 12-gold cost even though it starts in play rather than in a
            // hand.
            var card = new Card(
                cardInd: -1, // Home card is not in a hand, so no need for an index
                source: CardSource.Player,
                cardType: Location,
                isPlayerCard: true,
                cost: new ResourceAmount(Resource.Gold, 12),
                effects: effects,
                accessDirection: accessDirection)
                .WithName("Home");

            return (card, random);
        }

        /// <summary>
        /// Draws card types until one produces a card. It returns the card, the advanced random and
        /// the advanced sequence, which also counts draws spent on skipped or failed types. If
        /// every CardType value has failed, it throws instead of returning null.
        /// </summary>
        public (Card? card, ImmutableRandom random, CardTypeSequence threatCardTypeSequence) SynthesizeThreatCard(GameState state, ImmutableRandom random, CardTypeSequence threatCardTypeSequence, double minValue, double maxValue, int numTurn)
        {
            // Failures are remembered for the length of this call only. The next call starts with
            // an empty set, so a type that failed here may succeed on a later turn with a
            // different state.
            HashSet<CardType> failedCardTypes = new HashSet<CardType>(); // A card type fails as soon as we don't synthesize a card of the corresponding type
            while (true)
            {
                // The sequence is advanced before the failed-type check. A type drawn only to be
                // skipped still moves the sequence along, and the caller receives that moved
                // sequence.
                var (cardType, newThreatCardTypeSequence, newRandom) = ThreatCardTypeSequencer.GetNextCardType(threatCardTypeSequence, random, numTurn);
                threatCardTypeSequence = newThreatCardTypeSequence;
                random = newRandom;

                if (failedCardTypes.Contains(cardType))
                {
                    continue;
                }

                // Units and local conditions may come back as one card that stands for several
                // threat copies. Every other type goes straight to SynthesizeCardOfType.
                var (card, synthesizeRandom) = SynthesizePotentiallyDuplicateThreatCard(state, random, cardType, minValue, maxValue);
                random = synthesizeRandom;

                if (card == null)
                {
                    failedCardTypes.Add(cardType);
                    // Ends the loop once the number of failed types reaches the number of CardType
                    // values, so the throw below is reached only when every type has failed in
                    // this call.
                    if (failedCardTypes.Count >= Enum.GetValues(typeof(CardType)).Length)
                    {
                        break;
                    }

                    continue;
                }

                return (card, random, threatCardTypeSequence);
            }

            throw new Exception("Failed to generate a card");
        }

        /// <summary>
        /// Works like SynthesizeThreatCard but uses the planning sequencer, which takes no turn
        /// number, and builds player-sourced cards. It throws once every CardType value has failed
        /// within one call.
        /// </summary>
        public (Card? card, ImmutableRandom random, CardTypeSequence planningCardTypeSequence) SynthesizePlanningCard(GameState state, ImmutableRandom random, CardTypeSequence planningCardTypeSequence, double minValue, double maxValue)
        {
            HashSet<CardType> failedCardTypes = new HashSet<CardType>(); // A card type fails as soon as we don't synthesize a card of the corresponding type
            while (true)
            {
                var (cardType, newPlanningCardTypeSequence, newRandom) = PlanningCardTypeSequencer.GetNextCardType(planningCardTypeSequence, random);
                planningCardTypeSequence = newPlanningCardTypeSequence;
                random = newRandom;

                if (failedCardTypes.Contains(cardType))
                {
                    continue;
                }

                var randomForCondition = random;
                // For player cards other than locations, SynthesizeCardOfType scales the requested
                // range by resource generation. FinishPlanningCard later divides the pricing
                // multiplier by the same factor.
                var (card, synthesizeRandom) = SynthesizeCardOfType(state, random, cardType, CardSource.Player, minValue, maxValue);
                random = synthesizeRandom;

                if (card == null)
                {
                    if (cardType == CardType.Character)
                    {
                        SynthesizeCardOfType(state, randomForCondition, cardType, CardSource.Player, minValue, maxValue);
                    }
                    failedCardTypes.Add(cardType);
                    if (failedCardTypes.Count >= Enum.GetValues(typeof(CardType)).Length)
                    {
                        break;
                    }

                    continue;
                }

                return (card, random, planningCardTypeSequence);
            }

            throw new Exception("Failed to generate a card");
        }

        /// <summary>
        /// Picks a copy count from per-turn weights, divides the value range by that count, and
        /// tries to build one card in the smaller range. A failed count is removed and another is
        /// drawn, and null comes back only after every count has failed.
        /// </summary>
        private (Card? card, ImmutableRandom random) SynthesizePotentiallyDuplicateThreatCard(GameState state, ImmutableRandom random, CardType cardType, double minValue, double maxValue)
        {
            if (cardType == CardType.Unit || cardType == CardType.LocalCondition)
            {
                var weights = ThreatDuplicateWeightsLookupTable.GetWeights(cardType, state.NumTurn).ToList();
                // Entry i of numCopies is i + 1, so it stays index-aligned with weights as both
                // lists lose the same index after each failure.
                var numCopies = Enumerable.Range(1, weights.Count).ToList();
                while (weights.Count > 0)
                {
                    var weightedOutcomeValue = random.NextDouble(ref random);
                    var weightedOutcomeIndex = ProbabilityService.WeightedOutcomeDefaultFirst(weights, weightedOutcomeValue);
                    var selectedNumCopies = numCopies[weightedOutcomeIndex];

                    var hasRoomForCopies = true;
                    if (cardType == CardType.LocalCondition)
                    {
                        // Counts only player locations in play. With two player locations, a roll
                        // of three copies is dropped and another count is drawn.
                        var playerLocationCount = ZoneService.GetCards(state, CardType.Location, CardZone.CardsInPlay, CardOwnershipQuery.Player).Length;
                        if (selectedNumCopies > playerLocationCount)
                        {
                            // More copies than there are player locations in play would be pointless
                            hasRoomForCopies = false;
                        }
                    }

                    if (hasRoomForCopies)
                    {
                        // Each copy carries an equal share of the budget. A range of 6 to 12
                        // rolled as three copies asks for one card worth 2 to 4.
                        var newMinValue = (minValue / selectedNumCopies);
                        var newMaxValue = (maxValue / selectedNumCopies);
                        var (card, synthesizeRandom) = SynthesizeCardOfType(state, random, cardType, CardSource.Threat, newMinValue, newMaxValue);
                        random = synthesizeRandom;

                        if (card != null)
                        {
                            // Only multi-copy results are marked, so a single-copy card stays as
                            // SynthesizeCardOfType returned it.
                            if (selectedNumCopies != 1)
                            {
                                card = card.WithNumThreatCopiesCreated(selectedNumCopies);
                            }

                            return (card, random);
                        }
                    }

                    weights.RemoveAt(weightedOutcomeIndex);
                    numCopies.RemoveAt(weightedOutcomeIndex);
                }

                return (null, random);
            }
            else
            {
                return SynthesizeCardOfType(state, random, cardType, CardSource.Threat, minValue, maxValue);
            }
        }

        /// <summary>
        /// Entry point for one card of a given type and source. It scales player non-location
        /// ranges, sends player units to the new pipeline when selected, and otherwise tries effect
        /// counts drawn by weight until a builder returns a card. It returns null when every count
        /// fails.
        /// </summary>
        public (Card? card, ImmutableRandom random) SynthesizeCardOfType(GameState state, ImmutableRandom random, CardType cardType, CardSource source, double minValue, double maxValue)
        {
            if (source == CardSource.Player && cardType != CardType.Location)
            {
                var valueMultiplier = GetNonLocationPlayerCardValueScalingBasedOnResourceGeneration(state);
                minValue *= valueMultiplier;
                maxValue *= valueMultiplier;
            }

            // When the new pipeline is selected, player units skip the effect-count weights
            // entirely; the new pipeline chooses one or two effects itself.
            if (UnitGenerationPipelineSelectionVar.Value == 1 &&
                cardType == CardType.Unit &&
                source == CardSource.Player)
            {
                return SynthesizeUnitCard_Player_New(state, random, minValue, maxValue);
            }

            var effectWeightsByType = GameParameters.NumEffectWeightsByCardSourceAndType;
            // Before mid-game, the early effect-count table replaces the normal one for every
            // source and type.
            if (!state.IsInMidGame)
            {
                effectWeightsByType = GameParameters.NumEffectWeightsByCardSourceAndType_Early;
            }
            // Weight index i means i effects. A zero weight at index 0 removes the zero-effect
            // option from both lists together, so indices stay aligned. A non-zero weight there
            // keeps zero effects possible.
            var weights = effectWeightsByType[(source, cardType)].ToList();
            var numEffects = Enumerable.Range(0, weights.Count).ToList();

            // Don't generate cards with 0 effects
            if (weights[0] == 0)
            {
                weights.RemoveAt(0);
                numEffects.RemoveAt(0);
            }
            while (weights.Count > 0)
            {
                // Each attempt draws a count by weight among the counts still left. A failed count
                // is removed below, so no count is tried twice and the loop ends after as many
                // attempts as there are options.
                var weightedOutcomeValue = random.NextDouble(ref random);
                var weightedOutcomeIndex = ProbabilityService.WeightedOutcomeDefaultFirst(weights, weightedOutcomeValue);
                var selectedNumEffects = numEffects[weightedOutcomeIndex];

                Card? card;
                // Each branch returns as soon as its builder gives a card. A null falls through to
                // removing the tried count. Types without a branch throw on the first attempt.
                if (cardType == CardType.Location)
                {
                    (card, random) = SynthesizeLocationCard(state, random, source, selectedNumEffects, minValue, maxValue);
                    if (card != null)
                    {
                        return (card, random);
                    }
                }
                else if (cardType == CardType.Unit)
                {
                    (card, random) = SynthesizeUnitCard(state, random, source, selectedNumEffects, minValue, maxValue);
                    if (card != null)
                    {
                        return (card, random);
                    }
                }
                else if (cardType == CardType.Character)
                {
                    (card, random) = SynthesizeCharacterCard(state, random, source, selectedNumEffects, minValue, maxValue);
                    if (card != null)
                    {
                        return (card, random);
                    }
                }
                else if (cardType == CardType.Action)
                {
                    (card, random) = SynthesizeActionCard(state, random, source, selectedNumEffects, minValue, maxValue);
                    if (card != null)
                    {
                        return (card, random);
                    }
                }
                else if (cardType == CardType.LocalCondition)
                {
                    (card, random) = SynthesizeConditionLocalCard(state, random, source, selectedNumEffects, minValue, maxValue);
                    if (card != null)
                    {
                        return (card, random);
                    }
                }
                else if (cardType == CardType.GlobalCondition)
                {
                    (card, random) = SynthesizeConditionGlobalCard(state, random, source, selectedNumEffects, minValue, maxValue);
                    if (card != null)
                    {
                        return (card, random);
                    }
                }
                else
                {
                    throw new Exception($"Unexpected card type {cardType}");
                }

                weights.RemoveAt(weightedOutcomeIndex);
                numEffects.RemoveAt(weightedOutcomeIndex);
            }

            return (null, random);
        }

        /// <summary>
        /// Builds a player location. It divides the range by the location multiplier, draws a link
        /// count by weight and spends link cost from the budget, places the links on random
        /// distinct sides, and fills in primary and secondary effects. When a link count cannot be
        /// afforded or yields no effects, another count is tried, and null comes back once all four
        /// have failed.
        /// </summary>
        private (Card? card, ImmutableRandom random) SynthesizeLocationCard(GameState state, ImmutableRandom random, CardSource source, int numEffects, double minValue, double maxValue)
        {
            var valueMultiplier = Balancing_LocationValueMultiplier.Value;
            minValue = minValue / valueMultiplier;
            maxValue = maxValue / valueMultiplier;


            // Used only as the context card for effect synthesis. The card that is returned comes
            // from Card.CreateLocationCard inside FinishPlanningCard.
            var unadornedCard = new Card(
                cardInd: -1, // Only used in GameViewModel
                source: source,
                cardType: CardType.Location,
                isPlayerCard: true,
                cost: ResourceAmount.Free,
                effects: ImmutableArray.Create<IEffect>(),
                accessDirection: AccessDirectionFlags.None);

            // The possibilities list holds 1 to 4 links and is index-aligned with the configured
            // weights. Both lose the same entry after a failed attempt.
            var numAccessDirectionsPossibilities = new List<int>() { 1, 2, 3, 4 };
            var numAccessDirectionsWeights = GameParameters.LocationNumAccessDirectionsWeights.ToList();
            while (numAccessDirectionsPossibilities.Count > 0)
            {
                var weightedOutcomeValue = random.NextDouble(ref random);
                var weightedOutcomeIndex = ProbabilityService.WeightedOutcomeDefaultFirst(numAccessDirectionsWeights, weightedOutcomeValue);
                var numAccessDirections = numAccessDirectionsPossibilities[weightedOutcomeIndex];

                // The first link is free. With a link cost of 1, three links cost 2, and with a
                // maximum of 1.5 the draw is rejected and another count is tried.
                var costForAccessDirections = LocationGeneration_LinkCost.Value * (numAccessDirections - 1);
                if (costForAccessDirections <= maxValue)
                {
                    AccessDirectionFlags accessDirection = AccessDirectionFlags.None;
                    // Sides are drawn without replacement from the remaining indices, so the links
                    // chosen are always distinct. Drawing four links uses every side.
                    var accessDirections = new List<int>() { 0, 1, 2, 3 };
                    for (var i = 0; i < numAccessDirections; i++)
                    {
                        var randomAccessDirectionIndex = random.Next(accessDirections.Count, ref random);
                        var randomAccessDirection = accessDirections[randomAccessDirectionIndex];
                        if (randomAccessDirection == 0)
                        {
                            accessDirection |= AccessDirectionFlags.North;
                        }
                        else if (randomAccessDirection == 1)
                        {
                            accessDirection |= AccessDirectionFlags.East;
                        }
                        else if (randomAccessDirection == 2)
                        {
                            accessDirection |= AccessDirectionFlags.South;
                        }
                        else
                        {
                            accessDirection |= AccessDirectionFlags.West;
                        }

                        accessDirections.RemoveAt(randomAccessDirectionIndex);
                    }

                    // Only the minimum is clamped at zero. The maximum stays non-negative because
                    // the link cost was checked against it above.
                    var newMinValue = Math.Max(0, minValue - costForAccessDirections);
                    var newMaxValue = maxValue - costForAccessDirections;

                    var card = unadornedCard.WithAccessDirection(accessDirection);

                    // Finds the last threshold not above the number of player locations; if every
                    // threshold is at or below the count, the last index is kept. With thresholds
                    // 0, 3, 6 and four locations, the loop stops at index 2 and the index used is
                    // 1.
                    var playerLocationsCount = ZoneService.GetCards(state, CardType.Location, CardZone.CardsInPlay, CardOwnershipQuery.Player).Length;
                    var thresholds = GameParameters.LocationCard_EffectGenerationModeThresholds;
                    var thresholdIndex = thresholds.Length - 1;
                    for (var i = 0; i < thresholds.Length; i++)
                    {
                        if (playerLocationsCount < thresholds[i])
                        {
                            // If we break here, the threshold was exceeded last time
                            thresholdIndex = i - 1;
                            break;
                        }
                    }

                    // A higher multiplier raises the chance of the secondary-only path. A
                    // multiplier of 0 makes the probability 0, so every draw takes the primary
                    // path.
                    var probGenerateEffectsOnlyAtThreshold = GameParameters.LocationCard_ProbGenerateSecondaryEffectsOnlyAtThreshold[thresholdIndex] * LocationGeneration_ProbGenerateSecondaryEffectsOnlyMultiplier.Value;
                    ImmutableArray<IEffect> effects;
                    var synthesizeSecondaryEffectsCheckRandom = random.NextDouble(ref random);
                    // On the primary path one effect is made under the first-effect range rule,
                    // and the continuation adds numEffects - 1 secondary effects. On the other
                    // path all numEffects are secondary. Both paths work in the range already
                    // reduced by link cost.
                    if (synthesizeSecondaryEffectsCheckRandom >= probGenerateEffectsOnlyAtThreshold)
                    {
                        // Synthesize a single regular 'Primary' Effect, then the remaining effects as secondary effects
                        var effectSynthesisContext = new EffectSynthesisContext(state, EffectLocation.Planning_Location, card);
                        (effects, random) = EffectSynthesisService.SynthesizeEffects(random,
                            effectSynthesisContext,
                            1,
                            newMinValue,
                            newMaxValue,
                            0,
                            PlanningLocationCardFirstEffectOfMultipleValueRangeRule,
                            (r, a, c) =>
                            {
                                // The continuation rejects the primary effect when its accrued
                                // value is zero or less. When the card should hold one effect, it
                                // accepts with nothing more added.
                                if (a <= 0)
                                {
                                    return (false, ImmutableArray<IEffect>.Empty, r);
                                }

                                if (numEffects == 1)
                                {
                                    return (true, ImmutableArray<IEffect>.Empty, r);
                                }

                                // The secondary call gets the location range after the multiplier
                                // division but before link cost is taken off, together with the
                                // accrued value from the primary effect, under the non-skewed
                                // rule.
                                var secondaryEffectSynthesisContext = c.WithLocation(EffectLocation.Planning_Location_Secondary);
                                var (secondaryEffects, secondaryRandom) = EffectSynthesisService.SynthesizeEffects(r,
                                    secondaryEffectSynthesisContext,
                                    numEffects - 1,
                                    minValue,
                                    maxValue,
                                    a,
                                    NonSkewedCardValueRangeRule,
                                    null);
                                return (true, secondaryEffects, secondaryRandom);
                            });
                    }
                    else
                    {
                        // Just create secondary effects
                        var nonLocationEffectSynthesisContext = new EffectSynthesisContext(state, EffectLocation.Planning_Location_Secondary, card);
                        (effects, random) = EffectSynthesisService.SynthesizeEffects(random,
                            nonLocationEffectSynthesisContext,
                            numEffects,
                            newMinValue,
                            newMaxValue,
                            0,
                            NonSkewedCardValueRangeRule,
                            null);
                    }

                    // An empty result means this link count failed, so its entry is removed and
                    // another count is drawn. Otherwise the link cost is passed on as accrued
                    // value, so links are priced along with the effects.
                    if (effects.Length > 0)
                    {
                        // The balancing multiplier and flat reduction given here are applied in
                        // GetCost. Dividing the range above and multiplying back here leaves the
                        // multiplier neutral for the value aimed at while still scaling the price.
                        return FinishPlanningCard(state, CardType.Location, effects, random, costForAccessDirections, GameParameters.LocationCard_BaseResourceWeights, () =>
                        {
                            return Card.CreateLocationCard(accessDirection, CardSource.Player);
                        }, valueMultiplier, LocationGeneration_FlatCostReduction.Value);
                    }
                }

                numAccessDirectionsPossibilities.RemoveAt(weightedOutcomeIndex);
                numAccessDirectionsWeights.RemoveAt(weightedOutcomeIndex);
            }

            return (null, random);
        }

        /// <summary>
        /// Dispatches by source. Any source other than threat or player throws.
        /// </summary>
        private (Card? card, ImmutableRandom random) SynthesizeUnitCard(GameState state, ImmutableRandom random, CardSource source, int numEffects, double minValue, double maxValue)
        {
            if (source == CardSource.Threat)
            {
                return SynthesizeUnitCard_Threat(state, random, numEffects, minValue, maxValue);
            }
            else if (source == CardSource.Player)
            {
                return SynthesizeUnitCard_Player(state, random, numEffects, minValue, maxValue);
            }

            throw new Exception($"Unexpected source {source}");
        }

        /// <summary>
        /// New player unit pipeline. It rolls a value uniformly in the range. At 5 or below the
        /// unit is all strength with no effects. Above 5, part of the value goes to one or two
        /// effects, and strength is taken from what is left. Cards below strength 1 are rejected.
        /// </summary>
        private (Card? card, ImmutableRandom random) SynthesizeUnitCard_Player_New(GameState state, ImmutableRandom random, double minValue, double maxValue)
        {
            var unitValue = random.NextDouble(ref random) * (maxValue - minValue) + minValue;
            var unitStrength = -1;
            var effects = ImmutableArray.Create<IEffect>();
            if (unitValue <= 5)  // 5 is arbitrary
            {
                unitStrength = (int)Math.Round(UnitService.CalculateStrength(unitValue));
            }
            else
            {
                var minimumValueBeforeEffects = UnitGenerationMinimumValueBeforeEffectsVar.Value;
                var minimumEffectsValueMultiplier = UnitGenerationMinimumEffectsValueMultiplierVar.Value;
                var maximumEffectsValueMultiplier = UnitGenerationMaximumEffectsValueMultiplierVar.Value;
                var maximumEffectsValueCapMultiplier = UnitGenerationMaximumEffectsValueCapMultiplierVar.Value;

                var minEffectsValue = (unitValue - minimumValueBeforeEffects) * minimumEffectsValueMultiplier;
                // Example with a value of 7 and default variables: the minimum is 3 * 0.2 = 0.6
                // and the maximum is min(3, 4.2) = 3.
                var maxEffectsValue = Math.Min((unitValue - minimumValueBeforeEffects) * maximumEffectsValueMultiplier, unitValue * maximumEffectsValueCapMultiplier);

                var unadornedCost = (int)Math.Round(unitValue);


                // Before any effects exist, the context card's strength assumes the effects will
                // land at the middle of their range, so effect synthesis sees a plausible unit.
                var unadornedUnitStrength = (int)Math.Round(UnitService.CalculateStrength(unitValue - ((maxEffectsValue + minEffectsValue) * 0.5)));
                var card = new Card(
                    cardInd: -1, // Only used in GameViewModel
                    source: CardSource.Player,
                    cardType: CardType.Unit,
                    isPlayerCard: true,
                    cost: new ResourceAmount(Resource.Gold, unadornedCost),
                    effects: ImmutableArray.Create<IEffect>(),
                    strength: unadornedUnitStrength,
                    numUnits: 1,
                    loyalty: 0);

                var effectSynthesisContext = new EffectSynthesisContext(state, EffectLocation.Planning_Unit, card);
                var numEffectsRandomized = new List<int>() { 1, 2 };
                // Tries one and two effects in random order and stops at the first non-empty
                // result. If both fail, the unit keeps no effects and its strength comes from the
                // whole value.
                while (numEffectsRandomized.Count > 0 && effects.Length == 0)
                {
                    var randomIndex = random.Next(numEffectsRandomized.Count, ref random);
                    var randomNumEffects = numEffectsRandomized[randomIndex];
                    numEffectsRandomized.RemoveAt(randomIndex);
                    (effects, random) = EffectSynthesisService.SynthesizeEffects(random, effectSynthesisContext, randomNumEffects, minEffectsValue, maxEffectsValue, accruedValue: 0, EqualValueRangeRule, null);
                }

                var effectsValue = effects.Sum(e => e.Value);
                // Strength is recomputed from the value left after the actual effects, so the
                // split between effects and strength follows what was produced rather than the
                // midpoint estimate.
                unitStrength = (int)Math.Round(UnitService.CalculateStrength(unitValue - effectsValue));
            }

            if (unitStrength < 1)
            {
                // Could maybe support 0 strength units in the future, but seems somewhat worthless right now with threats not having abilities.
                return (null, random);
            }

            // Pricing uses the value of the rounded strength, not the rolled value, so rounding
            // strength up or down moves the cost with it.
            var unitCost = UnitService.CalculateValue(unitStrength);

            return FinishPlanningCard(state, CardType.Unit, effects, random, unitCost, GameParameters.MilitaryUnitCard_BaseResourceWeights, () =>
            {
                return Card.CreatePlayerUnitCard(unitStrength);
            });
        }

        /// <summary>
        /// Older player unit pipeline. It splits the range evenly between the unit body and
        /// numEffects effects, rolls a body value biased toward the middle, snaps it to a whole
        /// strength, then makes effects for the remaining shares. It rejects the card when body
        /// plus effects fall outside the original range.
        /// </summary>
        private (Card? card, ImmutableRandom random) SynthesizeUnitCard_Player(GameState state, ImmutableRandom random, int numEffects, double minValue, double maxValue)
        {
            // The body counts as one share. A range of 6 to 9 with two effects gives each share 2
            // to 3.
            var byEffectMinValue = minValue / (numEffects + 1);
            var byEffectMaxValue = maxValue / (numEffects + 1);
            // When even the minimum share is worth less than a strength-1 unit, effects are
            // dropped and the whole range goes to the body.
            if (byEffectMinValue < UnitService.CalculateValue(1))
            {
                // There's no point synthesizing effects that don't significantly affect the card when the baseline unit's power is 1
                numEffects = 0;
                byEffectMinValue = minValue;
                byEffectMaxValue = maxValue;
            }

            var newMinValue = byEffectMinValue;
            var newMaxValue = byEffectMaxValue;

            // Random bias towards the middle
            var unitValue = ((random.NextDouble(ref random) + random.NextDouble(ref random)) * 0.5) * (newMaxValue - newMinValue) + newMinValue;
            // Averaging two uniform draws makes a triangular distribution, so values near the
            // middle of the share range are more likely than the ends.
            var unitStrength = (int)Math.Round(UnitService.CalculateStrength(unitValue));
            if (unitStrength < 1)
            {
                unitStrength = 1;
            }
            // Strength is clamped to at least 1 and the value is recalculated from the whole
            // strength. The check below then lets strength 1 exceed the maximum but steps any
            // larger strength down once.
            unitValue = UnitService.CalculateValue(unitStrength);
            if (unitStrength > 1 && unitValue > maxValue)
            {
                // Units of strength 1 should always be allowed. Loyalty, for instance, requires a unit card of this strength for now.
                // Units of larger strength that exceed the maximum value are reduced by one.
                --unitStrength;
                unitValue = UnitService.CalculateValue(unitStrength);
            }

            // Only the context card used for effect synthesis gets this gold cost.
            // FinishPlanningCard gives the final card a cost through GetCost.
            var cost = (int)Math.Round(-ResourceValuator.ConvertToAmount(Resource.Gold, -unitValue));

            var unadornedCard = new Card(
                cardInd: -1, // Only used in GameViewModel
                source: CardSource.Player,
                cardType: CardType.Unit,
                isPlayerCard: true,
                cost: new ResourceAmount(Resource.Gold, cost),
                effects: ImmutableArray.Create<IEffect>(),
                strength: unitStrength,
                numUnits: 1,
                loyalty: 0);

            var effects = ImmutableArray.Create<IEffect>();
            if (numEffects > 0)
            {
                // Effects get numEffects shares of the per-share range. The total is checked again
                // below because the range rule governs the effects alone, not the body plus
                // effects.
                var effectsMinValue = byEffectMinValue * numEffects;
                var effectsMaxValue = byEffectMaxValue * numEffects;
                var effectSynthesisContext = new EffectSynthesisContext(state, EffectLocation.Planning_Unit, unadornedCard);
                (effects, random) = EffectSynthesisService.SynthesizeEffects(random, effectSynthesisContext, numEffects, effectsMinValue, effectsMaxValue, accruedValue: 0, EqualValueRangeRule, null);
                var finalCardValue = effects.Sum(e => e.Value) + unitValue;
                if (finalCardValue < minValue || finalCardValue > maxValue)
                {
                    // The effect range rule does not apply to the final value of a card after all effects are take into account
                    return (null, random);
                }
            }

            return FinishPlanningCard(state, CardType.Unit, effects, random, unitValue, GameParameters.MilitaryUnitCard_BaseResourceWeights, () =>
            {
                return Card.CreatePlayerUnitCard(unitStrength);
            });
        }

        /// <summary>
        /// Builds a threat unit. The value range is negated so the unit's strength value is sampled
        /// on the inverted scale. The range is then flipped back to check the total with effects.
        /// Threat units cost nothing and do not go through FinishPlanningCard.
        /// </summary>
        private (Card? card, ImmutableRandom random) SynthesizeUnitCard_Threat(GameState state, ImmutableRandom random, int numEffects, double minValue, double maxValue)
        {
            // When a player kills a threat, we use the negation of the threat card to calculate the benefit the player gets.
            // e.g. If a threat card is worth 5, and the player kills it, they gain a resource generation that is worth 5.
            // Therefore we must invert the extrema when generating a threat card; otherwise we generate cards with the incorrect value.
            var tempMinValue = -maxValue;
            // Example: a requested range of 4 to 10 becomes -10 to -4 here.
            var tempMaxValue = -minValue;
            minValue = tempMinValue;
            maxValue = tempMaxValue;

            var newMinValue = minValue * 0.5;
            var newMaxValue = maxValue;

            // Random bias towards the middle
            var unitValue = ((random.NextDouble(ref random) + random.NextDouble(ref random)) * 0.5) * (newMaxValue - newMinValue) + newMinValue;
            // The sample window runs from half the inverted minimum to the inverted maximum, so
            // -10 to -4 is sampled between -5 and -4.
            var unitStrength = (int)Math.Round(UnitService.CalculateStrength(unitValue));
            unitValue = UnitService.CalculateValue(unitStrength);
            // Strength can move one step down when its value is over the maximum, or one step up
            // when it is under the minimum. A card needing both moves, or whose step up
            // overshoots, is rejected.
            bool decrementedStrength = false;
            if (unitValue > maxValue)
            {
                --unitStrength;
                unitValue = UnitService.CalculateValue(unitStrength);
                decrementedStrength = true;
            }
            if (unitValue < minValue)
            {
                if (decrementedStrength)
                {
                    // Don't keep going back and forth
                    return (null, random);
                }
                ++unitStrength;
                unitValue = UnitService.CalculateValue(unitStrength);
                if (unitValue > maxValue)
                {
                    return (null, random);
                }
            }
            // Strength is checked only after the adjustments because a step down can take it below
            // 1.
            if (unitStrength < 1)
            {
                // Could maybe support 0 strength units in the future, but seems somewhat worthless right now with threats not having abilities.
                return (null, random);
            }

            // This effectless card serves only as the effect synthesis context. The returned card
            // is rebuilt with the produced effects below.
            var card = new Card(
                cardInd: -1, // Only used in GameViewModel
                source: CardSource.Threat,
                cardType: CardType.Unit,
                isPlayerCard: false,
                cost: ResourceAmount.Free,
                effects: ImmutableArray.Create<IEffect>(),
                strength: unitStrength,
                numUnits: 1,
                loyalty: 0);

            var effects = ImmutableArray.Create<IEffect>();
            if (numEffects > 0)
            {
                // Effect bounds are set on the inverted scale from what the body leaves, with the
                // maximum also capped by the body value itself.
                var effectsMinValue = minValue - unitValue;
                var effectsMaxValue = Math.Min(unitValue, maxValue - unitValue);
                // The unit value and the card range are negated back, and the effect range is
                // negated and swapped, so effects are requested and the total is checked on the
                // original scale.
                unitValue *= -1;

                // Threat generation need inversion as well. See similar comment and code above.
                tempMinValue = -maxValue;
                // Example: -10 to -4 goes back to 4 to 10, and effect bounds of a to b become -b
                // to -a.
                tempMaxValue = -minValue;
                minValue = tempMinValue;
                maxValue = tempMaxValue;
                tempMinValue = -effectsMaxValue;
                tempMaxValue = -effectsMinValue;

                // Threat unit effects are made with no range rule and no continuation. The final
                // total check below is the only range enforcement.
                var effectSynthesisContext = new EffectSynthesisContext(state, EffectLocation.Threat_Unit, card);
                (effects, random) = EffectSynthesisService.SynthesizeEffects(random, effectSynthesisContext, numEffects, tempMinValue, tempMaxValue, 0, null, null);
                var finalCardValue = effects.Sum(e => e.Value) + unitValue;
                if (finalCardValue < minValue || finalCardValue > maxValue)
                {
                    // The effect range rule does not apply to the final value of a card after all effects are take into account
                    return (null, random);
                }

                LastThreatCardValueStat.SetValue($"Unit, Strength: {unitValue}, Effects: {finalCardValue - unitValue}, Total: {finalCardValue}");
            }
            else
            {
                LastThreatCardValueStat.SetValue($"Unit, Strength: {unitValue}, Effects: 0");
            }


            return (new Card(
                cardInd: -1,
                source: CardSource.Threat,
                cardType: CardType.Unit,
                isPlayerCard: false,
                cost: ResourceAmount.Free,
                effects: effects,
                strength: unitStrength,
                numUnits: 1,
                loyalty: 0), random);
        }

        /// <summary>
        /// Builds a player character whose non-loyalty effects are made under the character rule. A
        /// continuation then adds one loyalty-wrapped effect priced from the accrued value. The
        /// card is rejected when no effects result or the sum falls outside the range.
        /// </summary>
        private (Card? card, ImmutableRandom random) SynthesizeCharacterCard(GameState state, ImmutableRandom random, CardSource source, int numEffects, double minValue, double maxValue)
        {
            // Synthesize the character's effects, followed by a loyalty effect
            var unadornedCard = new Card(
                cardInd: -1, // Only used in GameViewModel
                source: source,
                cardType: CardType.Character,
                isPlayerCard: true,
                cost: ResourceAmount.Free,
                effects: ImmutableArray.Create<IEffect>(),
                strength: 0,
                numUnits: 1,
                loyalty: GameParameters.InitialCharacterLoyalty);
            var effectSynthesisContext = new EffectSynthesisContext(state, EffectLocation.Planning_Character, unadornedCard);

            var (effects, sRandom) = EffectSynthesisService.SynthesizeEffects(random, effectSynthesisContext, numEffects, minValue, maxValue, 0, CharacterNonLoyaltyEffectsValueRangeRule, (r, a, c) =>
            {
                if (a <= 0)
                {
                    return (false, ImmutableArray<IEffect>.Empty, r);
                }

                // The loyalty range is proportional to the accrued value. With ratios of 0.5 and 1
                // and accrued value 6, the loyalty effect must be worth 3 to 6. A non-positive or
                // inverted range rejects the card.
                var minLoyaltyEffectValue = a * GameParameters.LoyaltyEffectMinValueRatioMultiplier;
                var maxLoyaltyEffectValue = a * GameParameters.LoyaltyEffectMaxValueRatioMultiplier;
                if (minLoyaltyEffectValue <= 0 || minLoyaltyEffectValue > maxLoyaltyEffectValue)
                {
                    return (false, ImmutableArray<IEffect>.Empty, r);
                }

                var c2 = c.WithLocation(EffectLocation.Planning_Character_Loyalty);
                var (e, r2) = EffectSynthesisService.SynthesizeEffects(r, c2, 1, minLoyaltyEffectValue, maxLoyaltyEffectValue, 0, null, null);
                if (e.Length == 0)
                {
                    return (false, ImmutableArray<IEffect>.Empty, r2);
                }

                // Only the first synthesized effect is wrapped. The wrapper is added as the
                // continuation's extra effect.
                var loyaltyEffect = new LoyaltyEffect(e[0]);
                var loyaltyEffects = ImmutableArray<IEffect>.Empty.Add(loyaltyEffect);
                return (true, loyaltyEffects, r2);
            });
            random = sRandom;

            if (effects.Length == 0)
            {
                return (null, random);
            }

            // The sum covers every returned effect, including the loyalty wrapper's value. The
            // zero accrued value below leaves the cost to the effects alone.
            var cardValue = effects.Sum(e => e.Value);
            if (cardValue < minValue || cardValue > maxValue)
            {
                return (null, random);
            }

            return FinishPlanningCard(state, CardType.Character, effects, random, 0, GameParameters.CharacterCard_BaseResourceWeights,
                () => { return Card.CreateCharacterCard(); });
        }

        /// <summary>
        /// Builds an action for either side using the same requested range. Threat actions skip
        /// pricing and come back free. Player actions are priced through FinishPlanningCard. Both
        /// are rejected when their effect sum falls outside the range.
        /// </summary>
        private (Card? card, ImmutableRandom random) SynthesizeActionCard(GameState state, ImmutableRandom random, CardSource source, int numEffects, double minValue, double maxValue)
        {
            var cardOwner = source == CardSource.Threat ? CardOwner.Threat : CardOwner.Player;
            var isPlayerCard = cardOwner == CardOwner.Player;
            var unadornedCard = new Card(
                cardInd: -1, // Only used in GameViewModel
                source: source,
                cardType: CardType.Action,
                isPlayerCard: isPlayerCard,
                cost: ResourceAmount.Free,
                effects: ImmutableArray.Create<IEffect>(),
                strength: 0,
                numUnits: 0,
                loyalty: 0);
            var effectSynthesisLocation = cardOwner == CardOwner.Threat ? EffectLocation.Threat_Action : EffectLocation.Planning_Action;
            var effectSynthesisContext = new EffectSynthesisContext(state, effectSynthesisLocation, unadornedCard);

            // No range rule or continuation is passed, so the sum check below is what keeps the
            // card inside the range.
            var (effects, sRandom) = EffectSynthesisService.SynthesizeEffects(random, effectSynthesisContext, numEffects, minValue, maxValue, 0, null, null);
            random = sRandom;

            var cardValue = effects.Sum(e => e.Value);
            if (cardValue < minValue || cardValue > maxValue)
            {
                return (null, random);
            }

            if (cardOwner == CardOwner.Threat)
            {
                LastThreatCardValueStat.SetValue($"Action: {cardValue}");

                return (new Card(
                    cardInd: -1,
                    source: source,
                    cardType: CardType.Action,
                    isPlayerCard: false,
                    cost: ResourceAmount.Free,
                    effects: effects,
                    strength: 0,
                    numUnits: 0,
                    loyalty: 0), random);
            }

            return FinishPlanningCard(state, CardType.Action, effects, random, 0, GameParameters.ActionCard_BaseResourceWeights,
                () => { return Card.CreatePlayerActionCard(); });
        }

        /// <summary>
        /// Threat local conditions are built by the threat condition service. Player ones go to the
        /// player builder. Any other source throws.
        /// </summary>
        private (Card? card, ImmutableRandom random) SynthesizeConditionLocalCard(GameState state, ImmutableRandom random, CardSource source, int numEffects, double minValue, double maxValue)
        {
            if (source == CardSource.Threat)
            {
                // The threat condition service reads randomness from the state, so the current
                // random is written into the state first and read back from the returned state.
                // That way the caller's random stream continues from wherever the service left it.
                state = state.WithRandom(random);
                var (gameState, card) = ThreatConditionCardSynthesisService.GenerateThreatConditionCard(state, numEffects, minValue, maxValue, isLocal: true);

                state = gameState;
                return (card, state.Random);
            }
            else if (source == CardSource.Player)
            {
                return SynthesizeConditionLocalCard_Player(state, random, numEffects, minValue, maxValue);
            }

            throw new Exception($"Unexpected source {source}");
        }

        /// <summary>
        /// Builds a player local condition only when at least one player location in play can take
        /// one. The range is divided by the local condition multiplier, which is given back to
        /// pricing.
        /// </summary>
        private (Card? card, ImmutableRandom random) SynthesizeConditionLocalCard_Player(GameState state, ImmutableRandom random, int numEffects, double minValue, double maxValue)
        {
            // The player can only get Local Condition cards if they have a location that can have local conditions
            var playerLocations = ZoneService.GetCards(state, CardType.Location, CardZone.CardsInPlay, CardOwnershipQuery.Player);
            if (!playerLocations.Any(l => CardDependencyDeterminer.CanCreateLocalConditionForLocation(state, l)))
            {
                return (null, random);
            }

            var valueMultiplier = Balancing_LocalConditionValueMultiplier.Value;
            minValue = minValue / valueMultiplier;
            maxValue = maxValue / valueMultiplier;

            var unadornedCard = new Card(
                cardInd: -1, // Only used in GameViewModel
                source: CardSource.Player,
                cardType: CardType.LocalCondition,
                isPlayerCard: true,
                cost: ResourceAmount.Free,
                effects: ImmutableArray.Create<IEffect>());

            // The context is an effectless local condition card. Effects get no range rule or
            // continuation, so the sum check below does the range enforcement.
            var effectSynthesisContext = new EffectSynthesisContext(state, EffectLocation.Planning_ConditionLocal, unadornedCard);
            (var effects, random) = EffectSynthesisService.SynthesizeEffects(random, effectSynthesisContext, numEffects, minValue, maxValue, 0, null, null);

            var cardValue = effects.Sum(e => e.Value);
            if (cardValue < minValue || cardValue > maxValue)
            {
                return (null, random);
            }

            return FinishPlanningCard(state, CardType.LocalCondition, effects, random, 0, GameParameters.ConditionLocalCard_BaseResourceWeights,
                () => { return Card.CreatePlayerConditionLocalCard(); }, valueMultiplier);
        }

        /// <summary>
        /// Mirrors the local condition dispatch, with the threat service asked for a global
        /// condition.
        /// </summary>
        private (Card? card, ImmutableRandom random) SynthesizeConditionGlobalCard(GameState state, ImmutableRandom random, CardSource source, int numEffects, double minValue, double maxValue)
        {
            if (source == CardSource.Threat)
            {
                state = state.WithRandom(random);
                // The random is threaded through the state in the same way as for threat local
                // conditions.
                var (gameState, card) = ThreatConditionCardSynthesisService.GenerateThreatConditionCard(state, numEffects, minValue, maxValue, isLocal: false);

                state = gameState;
                return (card, state.Random);
            }
            else if (source == CardSource.Player)
            {
                return SynthesizeConditionGlobalCard_Player(state, random, numEffects, minValue, maxValue);
            }

            throw new Exception($"Unexpected source {source}");
        }

        /// <summary>
        /// Works like the player local condition builder but has no location requirement and uses
        /// the global condition multiplier.
        /// </summary>
        private (Card? card, ImmutableRandom random) SynthesizeConditionGlobalCard_Player(GameState state, ImmutableRandom random, int numEffects, double minValue, double maxValue)
        {
            var valueMultiplier = Balancing_GlobalConditionValueMultiplier.Value;
            minValue = minValue / valueMultiplier;
            maxValue = maxValue / valueMultiplier;

            var unadornedCard = new Card(
                cardInd: -1, // Only used in GameViewModel
                source: CardSource.Player,
                cardType: CardType.GlobalCondition,
                isPlayerCard: true,
                cost: ResourceAmount.Free,
                effects: ImmutableArray.Create<IEffect>());

            var effectSynthesisContext = new EffectSynthesisContext(state, EffectLocation.Planning_ConditionGlobal, unadornedCard);
            (var effects, random) = EffectSynthesisService.SynthesizeEffects(random, effectSynthesisContext, numEffects, minValue, maxValue, 0, null, null);

            var cardValue = effects.Sum(e => e.Value);
            if (cardValue < minValue || cardValue > maxValue)
            {
                return (null, random);
            }

            return FinishPlanningCard(state, CardType.GlobalCondition, effects, random, 0, GameParameters.ConditionGlobalCard_BaseResourceWeights,
                () => { return Card.CreatePlayerConditionGlobalCard(); }, valueMultiplier);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Turns value into a resource cost. It applies the multiplier and reduction, spreads the
        /// value randomly around its centre, then spends it on one or two resources chosen by
        /// weights adjusted for effects, which early turns can sharpen. Zero or negative value
        /// gives a free card.
        /// </summary>
        private (ResourceAmount cost, ImmutableRandom random) GetCost(ImmutableRandom random, ImmutableArray<IEffect> effects, double additionalValue, ImmutableArray<Weighted<Resource>> baseResourceWeights, double valueMultiplier, double costReduction, int numTurn)
        {
            // Example: effects worth 5, link cost 1, multiplier 1 and reduction 2 give 4.
            var value = (effects.Sum(e => e.Value) + additionalValue) * valueMultiplier - costReduction;

            if (value <= 0)
            {
                return (ResourceAmount.Free, random);
            }

            // The spread is symmetric and proportional to value. With a half-range multiplier of
            // 0.25, a value of 4 becomes uniform between 3 and 5.
            var halfRangeOffset = value * GameParameters.CardCostValue_HalfRangeMultiplier;

            var randomizedMin = value - halfRangeOffset;
            var randomizedMax = value + halfRangeOffset;
            value = (random.NextDouble(ref random)) * (randomizedMax - randomizedMin) + randomizedMin;

            // Sorting by resource puts weight index i in line with the Resource value cast from it
            // below. This needs one weight per resource, starting from the first enum value, with
            // no gaps.
            var weights = baseResourceWeights.OrderBy(w => w.Element).Select(w => GetAdjustedWeight(w, effects)).ToList();

            if (GameParameters.PlanningCard_NumCostResourceTypeWeights.Length != 2)
            {
                throw new Exception("PlanningCard_NumCostResourceTypeWeights must have exactly 2 elements");
            }

            // The two-entry table decides between one and two resource types. It is capped by the
            // number of resources still weighted above zero, with a floor of 1, so a card with
            // only one usable resource always costs one resource.
            var numCostResourceTypes = Math.Min(Math.Max(1, weights.Count(w => w > 0)), ProbabilityService.WeightedOutcomeDefaultFirst(GameParameters.PlanningCard_NumCostResourceTypeWeights, random.NextDouble(ref random)) + 1);

            var isLess = false;
            var auspiciousnessProbability = ((CostLessRandomNumTurns.Value - numTurn + 1d) / CostLessRandomNumTurns.Value);
            if (auspiciousnessProbability > 0 && random.NextDouble(ref random) < auspiciousnessProbability)
            {
                for (var i = 0; i < weights.Count; i++)
                {
                    // Cubing makes the heaviest resource dominate. Weights 2, 1, 1 become 8, 1, 1,
                    // taking the first from 50% to 80%. Zero weights stay zero.
                    weights[i] = weights[i] * weights[i] * weights[i];
                }
                isLess = true;
            }

            ResourceAmount cost;
            if (numCostResourceTypes == 1)
            {
                // With one resource type, the whole value converts to an amount of the chosen
                // resource, rounded to a whole number.
                var costResource = (Resource)ProbabilityService.WeightedOutcomeDefaultFirst(weights, random.NextDouble(ref random));
                var costAmount = (int)Math.Round(-ResourceValuator.ConvertToAmount(costResource, -value));
                cost = new ResourceAmount(costResource, costAmount);
            }
            else
            {
                var firstCostResource = (Resource)ProbabilityService.WeightedOutcomeDefaultFirst(weights, random.NextDouble(ref random));
                // The first resource covers 25% to 75% of the value, or 40% to 90% on the
                // sharpened early-turn path. The second resource covers what is left after
                // rounding.
                var firstCostFactor = random.NextDouble(ref random) * .5 + (isLess ? .4 : .25);
                var firstCostAmount = (int)Math.Round(ResourceValuator.ConvertToAmount(firstCostResource, value * firstCostFactor));
                // The first amount is converted back to value after rounding, so the second
                // resource makes up the rounding difference.
                var firstCostTotal = ResourceValuator.Value(firstCostResource, firstCostAmount);

                Resource secondCostResource;
                // Redraws until the second resource differs from the first. Reaching this branch
                // requires at least two positive weights, so a different resource can be drawn.
                do
                {
                    secondCostResource = (Resource)ProbabilityService.WeightedOutcomeDefaultFirst(weights, random.NextDouble(ref random));
                } while (firstCostResource == secondCostResource);
                var removeCost = value - firstCostTotal;
                var secondCostAmount = (int)Math.Round(ResourceValuator.ConvertToAmount(secondCostResource, removeCost));

                cost = new ResourceAmount(firstCostResource, firstCostAmount) + new ResourceAmount(secondCostResource, secondCostAmount);
            }

            return (cost, random);
        }

        /// <summary>
        /// Multiplies a resource's base weight by the multiplier of each cost-modifying effect on
        /// the card. Base 2 with multipliers 0.5 and 3 gives 3. A zero weight stays zero and stops
        /// the loop early.
        /// </summary>
        private double GetAdjustedWeight(Weighted<Resource> resourceWeight, ImmutableArray<IEffect> effects)
        {
            var weight = resourceWeight.Weight;
            if (weight != 0)
            {
                for (var i = 0; i < effects.Length; i++)
                {
                    if (effects[i] is ICostResourceWeightModifyingEffect modifyingEffect)
                    {
                        weight = weight * modifyingEffect.GetResourceWeightMultiplier(resourceWeight.Element);
                        if (weight == 0)
                        {
                            break;
                        }
                    }
                }
            }
            return weight;
        }

        /// <summary>
        /// True only when both cards require the same cost resources and the effect service judges
        /// their effect lists similar.
        /// </summary>
        private bool AreTooSimilar(Card x, Card y)
        {
            return x.Cost.RequiresSameResources(y.Cost) && EffectService.AreSimilar(x.Effects, y.Effects);
        }

        /// <summary>
        /// Final assembly for every player card except the home card. Dependency comes first so its
        /// effect is priced. Cost comes next because location structure depends on it, and
        /// property-modifying effects come last so they see the finished cost and structure.
        /// </summary>
        private (Card? card, ImmutableRandom random) FinishPlanningCard(
            GameState state,
            CardType cardType,
            ImmutableArray<IEffect> effects,
            ImmutableRandom random,
            double accruedValue,
            ImmutableArray<Weighted<Resource>> baseResourceWeights,
            Func<Card> getUnadornedCard,
            double valueMultiplier = 1.0,
            double costReduction = 0)
        {
            if (cardType != CardType.Location)
            {
                // Undoes the resource-generation scaling that SynthesizeCardOfType applied to
                // player non-location ranges. With a factor of 2, a range doubled at the start is
                // priced at half its effect value, so the price follows unscaled value.
                valueMultiplier = valueMultiplier / GetNonLocationPlayerCardValueScalingBasedOnResourceGeneration(state);
            }

            // The dependency service may add an effect and assign an ID. The returned effects
            // replace the list, so pricing and the card both include the dependency effect.
            int dependencyID;
            (dependencyID, effects, random) = CardDependencyDeterminer.AddDependencyEffect(state, random, cardType, effects);

            var (cost, newRandom) = GetCost(random, effects, accruedValue, baseResourceWeights, valueMultiplier, costReduction, state.NumTurn);
            random = newRandom;
            // The unadorned card comes from the caller's factory, so the builders' context cards
            // never reach the result. Cost, effects and dependency ID are set here.
            var card = getUnadornedCard().WithCost(cost).WithEffects(effects).WithDependencyID(dependencyID);

            if (card.CardType == CardType.Location)
            {
                // Structure grows with the total converted cost, so a free location keeps only the
                // base structure.
                var strengthValue = LocationGeneration_BaseStrength.Value + (int)Math.Round(LocationGeneration_StrengthCostMultiplier.Value * cost.ConvertedTotal);
                card = card.WithStrength(strengthValue);
            }

            // Each property-modifying effect changes the card in list order, and each one sees the
            // changes made by the ones before it.
            foreach (var modifier in effects.OfType<IBasicCardPropertyModifierEffect>())
            {
                card = modifier.ModifyBasicCardProperty(card);
            }


            return (card, random);
        }

        /// <summary>
        /// Returns (player generation - (initial generation - 1)) raised to the configured
        /// exponent, with the base floored at 1. A total of 12 with an initial 9 gives 4, and an
        /// exponent of 0.5 turns that into 2. Any exponent yields at least 1 whenever the exponent
        /// is zero or positive.
        /// </summary>
        private double GetNonLocationPlayerCardValueScalingBasedOnResourceGeneration(GameState state)
        {
            var playerResourceGeneration = ResourceService.CalculateResourceGeneration(state).Item1;
            var focusedRPT = playerResourceGeneration.ConvertedTotal - (GameParameters.InitialResourceGenerationAmount - 1);
            return Math.Pow(Math.Max(1, focusedRPT), NonLocationPlayerCardScalingBasedOnResourceGeneration.Value);
        }
        #endregion
    }
}
