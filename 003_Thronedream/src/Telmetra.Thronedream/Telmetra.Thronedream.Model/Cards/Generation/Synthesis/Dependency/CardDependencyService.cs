/*
 * Chooses, while a new card is being generated, which existing card it will depend on, and adds
 * the matching effects to the new card's effect list. AddDependencyEffect tries six strategies in
 * a fixed order: local-condition location, act card, player character, threat condition, other
 * player card, and effect-driven candidates. It stops at the first strategy that returns an ID
 * other than -1. Each strategy receives and returns both the ImmutableRandom, advanced by every
 * roll, and the effects array, so the caller must carry on with the returned values. AreCompatible
 * filters candidates for four of the strategies, and CanCreateLocalConditionForLocation filters
 * locations for local conditions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards.Effects;
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Locations.Effects;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.Resources.Effects;
using Telmetra.Thronedream.Model.Units.Effects;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis.Dependency
{
    /// <summary>
    /// Service for making card dependencies
    /// </summary>
    internal class CardDependencyService
    {
        /// <summary>
        /// Passed on to effect interfaces (location-choosing and dependency-defining effects) so
        /// they can resolve services of their own.
        /// </summary>
        private readonly IServiceProvider ServiceProvider;
        private readonly ICardService CardService;
        private readonly IGameParameters GameParameters;
        private readonly IProbabilityService ProbabilityService;
        private readonly IZoneService ZoneService;
        private readonly IBoardService BoardService;
        private readonly ILocationPillagedDeterminer LocationPillagedDeterminer;
        private readonly IResourceValuator ResourceValuator;
        private readonly AtEndOfTurnLocationRepairsDamageEffectFactory AtEndOfTurnLocationRepairsDamageEffectFactory;
        private readonly UnitHealsAdditionalDamagePerTurnEffectFactory UnitHealsAdditionalDamagePerTurnEffectFactory;
        private readonly ColocatedUnitsDealLessDamageEffectFactory ColocatedUnitsDealLessDamageEffectFactory;

        public CardDependencyService(IServiceProvider serviceProvider,
                                     ICardService cardService,
                                     IGameParameters gameParameters,
                                     IProbabilityService probabilityService,
                                     IZoneService zoneService,
                                     IBoardService boardService,
                                     ILocationPillagedDeterminer locationPillagedDeterminer,
                                     IResourceValuator resourceValuator,
                                     AtEndOfTurnLocationRepairsDamageEffectFactory atEndOfTurnLocationRepairsDamageEffectFactory,
                                     UnitHealsAdditionalDamagePerTurnEffectFactory unitHealsAdditionalDamagePerTurnEffectFactory,
                                     ColocatedUnitsDealLessDamageEffectFactory colocatedUnitsDealLessDamageEffectFactory)
        {
            ServiceProvider = serviceProvider;
            CardService = cardService;
            GameParameters = gameParameters;
            ProbabilityService = probabilityService;
            ZoneService = zoneService;
            BoardService = boardService;
            LocationPillagedDeterminer = locationPillagedDeterminer;
            ResourceValuator = resourceValuator;
            AtEndOfTurnLocationRepairsDamageEffectFactory = atEndOfTurnLocationRepairsDamageEffectFactory;
            UnitHealsAdditionalDamagePerTurnEffectFactory = unitHealsAdditionalDamagePerTurnEffectFactory;
            ColocatedUnitsDealLessDamageEffectFactory = colocatedUnitsDealLessDamageEffectFactory;
        }

        /// <summary>
        /// A location accepts a new local condition only if three checks pass: it is player-owned,
        /// no local condition already sits on its board position, and no local condition in hand is
        /// already bound to it by a MustBePlayedOnCardEffect naming its ID.
        /// AddDependencyIfLocalCondition adds exactly that effect, so this last check keeps two
        /// generated local conditions in hand from targeting the same location.
        /// </summary>
        public bool CanCreateLocalConditionForLocation(GameState state, Card location)
        {
            if (!location.IsOwnedByPlayer)
            {
                return false;
            }

            var localConditionsAtLocation = BoardService.GetCardsAt(state, location.BoardPosition).Where(c => c.CardType == CardType.LocalCondition);
            if (localConditionsAtLocation.Any())
            {
                return false;
            }

            var conditionsInHand = ZoneService.GetCardsInHand(state).Where(c => c.CardType == CardType.LocalCondition);
            var alreadyHasConditionInHandPointingAtThisLocation = conditionsInHand.Any(c => c.Effects.Any(e => e is MustBePlayedOnCardEffect eff && eff.SpecificCardID == location.ID));
            if (alreadyHasConditionInHandPointingAtThisLocation)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries to add a dependency effect to a card, if card type allows dependencies
        /// </summary>
        /// <param name="state">Game state</param>
        /// <param name="random">Random state</param>
        /// <param name="cardType">Type of card to be generated</param>
        /// <param name="effects">Card effect</param>
        /// <returns>ID of the card that this card depends on, -1 if none</returns>
        public (int, ImmutableArray<IEffect>, ImmutableRandom) AddDependencyEffect(GameState state, ImmutableRandom random, CardType cardType, ImmutableArray<IEffect> effects)
        {
            (int dependencyID, effects, random) = AddDependencyIfLocalCondition(state, random, cardType, effects);
            // A strategy that picks nothing returns -1 and leaves effects unchanged, though random
            // may have advanced. Any other value ends the chain, including -2 from the act
            // strategy.
            if (dependencyID != -1)
            {
                return (dependencyID, effects, random);
            }

            (dependencyID, effects, random) = PossiblyAddDependencyOnActCard(state, random, cardType, effects);
            if (dependencyID != -1)
            {
                return (dependencyID, effects, random);
            }

            (dependencyID, effects, random) = PossiblyAddDependencyOnCharacter(state, random, cardType, effects);
            if (dependencyID != -1)
            {
                return (dependencyID, effects, random);
            }

            (dependencyID, effects, random) = PossiblyAddDependencyOnThreatCard(state, random, cardType, effects);
            if (dependencyID != -1)
            {
                return (dependencyID, effects, random);
            }

            (dependencyID, effects, random) = PossiblyAddDependencyOnRandomPlayerCard(state, random, cardType, effects);
            if (dependencyID != -1)
            {
                return (dependencyID, effects, random);
            }

            (dependencyID, effects, random) = PossiblyAddDependencyOnEffectDrivenCard(state, random, cardType, effects);
            if (dependencyID != -1)
            {
                return (dependencyID, effects, random);
            }

            // -1 means no dependency; the returned random still reflects every roll made by the
            // strategies above.
            return (-1, effects, random);
        }

        /// <summary>
        /// The first argument is the dependent card: its stored DependencyID is compared with the
        /// second card's ID.
        /// </summary>
        public bool IsCardDependentOn(Card card, Card dependsOnCard)
        {
            return dependsOnCard.ID == card.DependencyID;
        }

        /// <summary>
        /// Scans the hand in order and keeps every card whose DependencyID equals this card's ID;
        /// returns an empty array when none match.
        /// </summary>
        public ImmutableArray<Card> GetCardsInHandDependentOn(GameState state, Card card)
        {
            var result = new List<Card>();
            var hand = ZoneService.GetCardsInHand(state);
            for (var i = 0; i < hand.Length; ++i)
            {
                var handCard = hand[i];
                if (handCard.DependencyID == card.ID)
                {
                    result.Add(handCard);
                }
            }

            return result.ToImmutableArray();
        }

        /// <summary>
        /// Acts only for LocalCondition cards, where a dependency is mandatory. It picks one
        /// eligible player location by weighted chance and throws if there is none, so for this
        /// card type it never returns -1. For other types it returns -1 without touching effects or
        /// random.
        /// </summary>
        private (int dependencyID, ImmutableArray<IEffect> effects, ImmutableRandom random) AddDependencyIfLocalCondition(GameState state, ImmutableRandom random, CardType cardType, ImmutableArray<IEffect> effects)
        {
            var dependencyID = -1;
            if (cardType == CardType.LocalCondition)
            {
                var locations = ZoneService.GetCards(state, CardType.Location, CardZone.Board, CardOwnershipQuery.Player).Where(l => CanCreateLocalConditionForLocation(state, l));
                var locationsList = locations.ToList();
                if (locationsList.Count > 0)
                {
                    var weights = new List<double>();

                    for (var i = 0; i < locationsList.Count; ++i)
                    {
                        var location = locationsList[i];
                        // Each location starts at weight 1.0 and is multiplied by the weight from
                        // every location-choosing effect; for example, results 2 and 0.5 give 1.0.
                        // A result of zero or below first resets the running weight to 0.1 and
                        // then multiplies by that result, so a result of 0 yields weight 0.
                        double weight = 1.0;

                        for (var j = 0; j < effects.Length; ++j)
                        {
                            if (effects[j] is ILocalConditionLocationChoosingEffect l)
                            {
                                var result = l.GetLocationWeight(state, location, ServiceProvider);
                                if (result <= 0)
                                {
                                    weight = 0.1;
                                }
                                weight *= result;
                            }
                        }

                        weights.Add(weight);
                    }

                    // A single roll selects the index from the weights list, whose order matches
                    // locationsList.
                    var value = random.NextDouble(ref random);
                    var index = ProbabilityService.WeightedOutcomeDefaultFirst(weights, value);

                    dependencyID = locationsList[index].ID;
                    // The dependency is recorded with a 0 modifier and appended after the existing
                    // effects.
                    var dependencyEffect = new DependencyOnCharacterEffect(0, dependencyID);
                    effects = effects.Add(dependencyEffect);
                    // Add an effect to shrink down the list choosing the choose which location card gets played at
                    var mustBePlayedEffect = new MustBePlayedOnCardEffect(dependencyID);
                    // Inserted at index 0, so it comes before every other effect on the card.
                    effects = effects.Insert(0, mustBePlayedEffect);
                }
                else
                {
                    // Callers should only request a local condition when at least one location
                    // passes CanCreateLocalConditionForLocation; otherwise generation stops here.
                    throw new Exception("Tried to add dependency effect for local condition, but no valid locations found.");
                }
            }

            return (dependencyID, effects, random);
        }

        /// <summary>
        /// Candidates are act-sourced cards in play or in hand that pass AreCompatible, skipping
        /// hand cards that carry a ResourceEffect. With candidates, a 25% roll picks one uniformly.
        /// Without candidates, the card may instead receive the -2 placeholder dependency.
        /// </summary>
        private (int dependencyID, ImmutableArray<IEffect> effects, ImmutableRandom random) PossiblyAddDependencyOnActCard(GameState state, ImmutableRandom random, CardType cardType, ImmutableArray<IEffect> effects)
        {
            var dependencyID = -1;
            var actCards = ZoneService.GetCardsInPlayAndHand(state).Where(c => c.CardSource == CardSource.Act && (c.Zone != CardZone.Hand || !c.Effects.Any(e => e is ResourceEffect))).Where(c => AreCompatible(c, cardType, effects));
            var list = actCards.ToList();
            if (list.Count > 0)
            {
                var depOnActChance = 0.25;
                if (random.NextDouble(ref random) <= depOnActChance)
                {
                    var actCard = list[random.Next(list.Count, ref random)];
                    dependencyID = actCard.ID;
                    if (dependencyID != -1)
                    {
                        // The act dependency uses a -0.5 modifier, between the -0.25 used for
                        // characters and player cards and the -1 used for threats.
                        var dependencyEffect = new DependencyOnCharacterEffect(-0.5, dependencyID);
                        effects = effects.Add(dependencyEffect);

                        // When the act card is a Character and the new card is not, the new card's
                        // cost in the character's dominant resource drops by the act number. For
                        // example, NumAct 2 gives a change of -2, and the effect also carries the
                        // valuator's value for 2 of that resource.
                        if (actCard.CardType == CardType.Character && cardType != CardType.Character)
                        {
                            var resourceType = actCard.Cost.DominantResource;
                            var changeAmount = state.Act.NumAct;
                            var costEffect = new ChangeSpecificCardCostEffect(resourceType, -changeAmount, dependencyID, ResourceValuator.Value(new Core.ResourceAmount(resourceType, changeAmount)));
                            effects = effects.Add(costEffect);
                        }

                        // A new Unit tied to an act Location gets the damage-reduction effect
                        // scoped to that location; tied to an act Unit, it gets the effect scoped
                        // against that unit. Both calls tell the factory whether the effects
                        // already hold a ColocatedUnitsDealLessDamageEffect. Other act card types
                        // add nothing further.
                        if (cardType == CardType.Unit)
                        {
                            if (actCard.CardType == CardType.Location)
                            {
                                var hasUnitVsUnitEffectAlready = effects.Any(e => e is ColocatedUnitsDealLessDamageEffect);
                                var stackingEffect = ColocatedUnitsDealLessDamageEffectFactory.CreateAtSpecificLocationForPlayerUnit(state, 1, false, hasUnitVsUnitEffectAlready, dependencyID);
                                effects = effects.Add(stackingEffect);
                            }
                            else if (actCard.CardType == CardType.Unit)
                            {
                                var hasUnitVsUnitEffectAlready = effects.Any(e => e is ColocatedUnitsDealLessDamageEffect);
                                var stackingEffect = ColocatedUnitsDealLessDamageEffectFactory.CreateAgainstSpecificUnitForPlayerUnit(1, false, hasUnitVsUnitEffectAlready, dependencyID);
                                effects = effects.Add(stackingEffect);
                            }
                        }
                    }
                }
            }
            else if (state.Act.GoalCondition is IActGoalWithDependency dependencyAct && dependencyAct.IsRelevantCardType(cardType) || random.NextDouble(ref random) <= 0.25)
            {
                dependencyID = -2;
                var dependencyEffect = new DependencyOnCharacterEffect(0, dependencyID);
                effects = effects.Add(dependencyEffect);
            }

            return (dependencyID, effects, random);
        }

        /// <summary>
        /// Depends on a player-owned Character on the board that passes AreCompatible. The roll
        /// threshold is a GameParameters value scaled by 1 / (1 - 0.25), that is 4/3; for example,
        /// a parameter of 0.3 becomes 0.4.
        /// </summary>
        private (int dependencyID, ImmutableArray<IEffect> effects, ImmutableRandom random) PossiblyAddDependencyOnCharacter(GameState state, ImmutableRandom random, CardType cardType, ImmutableArray<IEffect> effects)
        {
            var dependencyID = -1;
            var characters = ZoneService.GetCards(state, CardType.Character, CardZone.Board, CardOwnershipQuery.Player).Where(c => AreCompatible(c, cardType, effects));
            var list = characters.ToList();
            if (list.Count > 0)
            {
                // A new Character gets zero chance only when there is exactly one candidate. With
                // more than one, the multiple-characters value replaces it for every card type.
                var chance = cardType == CardType.Character ? 0 : (GameParameters.DependentCardProbabilityWhenOneCharacter / (1 - 0.25));
                if (list.Count > 1)
                {
                    chance = GameParameters.DependentCardProbabilityWhenMultipleCharacters / (1 - 0.25);
                }

                if (random.NextDouble(ref random) <= chance)
                {
                    // If the effects already grant a loyalty change to a specific character, that
                    // effect decides. A positive amount makes that character the dependency,
                    // provided it is among the candidates; a zero or negative amount cancels the
                    // dependency. In either cancelling case the roll is already spent and -1 is
                    // returned, so the chain moves on.
                    var onPlayCharacterEffect = effects.OfType<OnPlaySpecificCharacterGetsLoyaltyModifierEffect>().FirstOrDefault();
                    if (onPlayCharacterEffect != null)
                    {
                        if (onPlayCharacterEffect.Amount > 0)
                        {
                            dependencyID = onPlayCharacterEffect.SpecificCardID;
                            if (!list.Any(c => c.ID == dependencyID))
                            {
                                dependencyID = -1;
                            }
                        }
                        else
                        {
                            dependencyID = -1;
                        }
                    }
                    else
                    {
                        // With no loyalty effect present, one candidate is picked uniformly.
                        var index = random.Next(list.Count, ref random);
                        var characterCard = list[index];
                        dependencyID = characterCard.ID;
                    }

                    if (dependencyID != -1)
                    {
                        var dependencyEffect = new DependencyOnCharacterEffect(-0.25, dependencyID);
                        effects = effects.Add(dependencyEffect);
                    }
                }
            }

            return (dependencyID, effects, random);
        }

        /// <summary>
        /// Candidates are threat-owned local or global conditions in play that did not come from an
        /// act. Any carrying a PayToRemoveFromPlayEffect, an IncrementingProbabilityEffect or an
        /// InNTurnsEffect due in two turns or fewer is excluded, and the rest must pass
        /// AreCompatible. A 50% roll then picks one uniformly.
        /// </summary>
        private (int dependencyID, ImmutableArray<IEffect> effects, ImmutableRandom random) PossiblyAddDependencyOnThreatCard(GameState state, ImmutableRandom random, CardType cardType, ImmutableArray<IEffect> effects)
        {
            var dependencyID = -1;
            var threatCards = ZoneService.GetCardsInPlay(state, CardOwnershipQuery.Threat).Where(c => c.CardSource != CardSource.Act && (c.CardType == CardType.LocalCondition || c.CardType == CardType.GlobalCondition)).Where(c => !c.Effects.Any(e => e is PayToRemoveFromPlayEffect || (e is InNTurnsEffect inNTurns && inNTurns.NumTurns <= 2) || e is IncrementingProbabilityEffect)).Where(c => AreCompatible(c, cardType, effects));
            var list = threatCards.ToList();
            if (list.Count > 0)
            {
                var depOnDifficultyProbability = 0.5;
                if (random.NextDouble(ref random) <= depOnDifficultyProbability)
                {
                    var threatCard = list[random.Next(list.Count, ref random)];
                    dependencyID = threatCard.ID;
                    if (dependencyID != -1)
                    {
                        // Threat dependencies use the strongest modifier in this class, -1.
                        var dependencyEffect = new DependencyOnCharacterEffect(-1, dependencyID);
                        effects = effects.Add(dependencyEffect);

                        // For non-Character cards, a threat that has a countdown also gets a
                        // ReduceInNTurnsEffect of 0.5 aimed at it. By the filter above, any
                        // InNTurnsEffect found here has more than 2 turns left.
                        var inNTurnsEffect = threatCard.Effects.OfType<InNTurnsEffect>().FirstOrDefault();
                        if (cardType != CardType.Character)
                        {
                            if (threatCard.CardType == CardType.GlobalCondition || threatCard.CardType == CardType.LocalCondition)
                            {
                                if (inNTurnsEffect != null)
                                {
                                    var costEffect = new ReduceInNTurnsEffect(0.5, dependencyID);
                                    effects = effects.Add(costEffect);
                                }
                            }
                        }
                    }
                }
            }

            return (dependencyID, effects, random);
        }

        /// <summary>
        /// Candidates are the player's own in-play cards that are neither act-sourced nor
        /// Characters, and that are not pillaged locations, passing AreCompatible. The chance grows
        /// with the count as n / (n + 1): one candidate gives 0.5, three give 0.75.
        /// </summary>
        private (int dependencyID, ImmutableArray<IEffect> effects, ImmutableRandom random) PossiblyAddDependencyOnRandomPlayerCard(GameState state, ImmutableRandom random, CardType cardType, ImmutableArray<IEffect> effects)
        {
            var dependencyID = -1;
            var playerCards = ZoneService.GetCardsInPlay(state, CardOwnershipQuery.Player).Where(c => c.CardSource != CardSource.Act && c.CardType != CardType.Character && c.IsOwnedByPlayer && (c.CardType != CardType.Location || !LocationPillagedDeterminer.IsLocationPillaged(c))).Where(c => AreCompatible(c, cardType, effects));
            var list = playerCards.ToList();
            if (list.Count > 0)
            {
                var chance = (double)(list.Count) / (double)(list.Count + 1);
                if (random.NextDouble(ref random) <= chance)
                {
                    if (list.Count > 0)
                    {
                        var playerCard = list[random.Next(list.Count, ref random)];
                        dependencyID = playerCard.ID;
                        if (dependencyID != -1)
                        {
                            // Global conditions get a 0 modifier; every other card type gets
                            // -0.25.
                            var dependencyEffect = new DependencyOnCharacterEffect(playerCard.CardType == CardType.GlobalCondition ? 0 : -0.25, dependencyID);
                            effects = effects.Add(dependencyEffect);

                            // Only a new Unit tied to a Location or a LocalCondition gets an extra
                            // location-scoped effect; a local condition is mapped to the location
                            // at its board position. The first matching kind already present
                            // decides: an extra repair if a repair effect exists, else an extra
                            // heal if a regen effect exists, else the colocated damage reduction.
                            if (cardType == CardType.Unit)
                            {
                                if (playerCard.CardType == CardType.Location || playerCard.CardType == CardType.LocalCondition)
                                {
                                    var location = playerCard.CardType == CardType.Location ? playerCard : BoardService.GetLocationCard(state, playerCard.BoardPosition);
                                    var hasRepairsEffectAlready = effects.Any(e => e is AtEndOfTurnLocationRepairsDamageEffect);
                                    if (hasRepairsEffectAlready)
                                    {
                                        var additionalEffect = AtEndOfTurnLocationRepairsDamageEffectFactory.CreateAdditionalAtSpecificLocation(location.ID);
                                        effects = effects.Add(additionalEffect);
                                    }
                                    else
                                    {
                                        var hasRegenEffectAlready = effects.Any(e => e is UnitHealsAdditionalDamagePerTurnEffect);
                                        if (hasRegenEffectAlready)
                                        {
                                            var regenEffect = UnitHealsAdditionalDamagePerTurnEffectFactory.CreateAdditionalAtSpecificLocation(location.ID, true);
                                            effects = effects.Add(regenEffect);
                                        }
                                        else
                                        {
                                            var hasUnitVsUnitEffectAlready = effects.Any(e => e is ColocatedUnitsDealLessDamageEffect);
                                            var stackingEffect = ColocatedUnitsDealLessDamageEffectFactory.CreateAtSpecificLocationForPlayerUnit(state, 1, false, hasUnitVsUnitEffectAlready, location.ID);
                                            effects = effects.Add(stackingEffect);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return (dependencyID, effects, random);
        }

        /// <summary>
        /// Half the time, asks every IDependencyDefiningEffect in the effects for candidates, each
        /// a card ID paired with a full replacement effect array, and pools them all; each call may
        /// advance random. One pair is chosen uniformly. Its effect array, not the incoming one,
        /// plus a new dependency effect becomes the result.
        /// </summary>
        private (int dependencyID, ImmutableArray<IEffect> effects, ImmutableRandom random) PossiblyAddDependencyOnEffectDrivenCard(GameState state, ImmutableRandom random, CardType cardType, ImmutableArray<IEffect> effects)
        {
            if (random.NextDouble(ref random) <= 0.5)
            {
                var dependencies = false;
                // results stays null until some effect yields at least one candidate; null after
                // the loop means nothing was found.
                List<(int, ImmutableArray<IEffect>)> results = null;
                for (var i = 0; i < effects.Length; ++i)
                {
                    if (effects[i] is IDependencyDefiningEffect defining)
                    {
                        (var dependencies2, random) = defining.GetPossibleDependencies(state, random, cardType, effects, ServiceProvider);
                        if (dependencies2.Length > 0)
                        {
                            if (!dependencies)
                            {
                                results = new List<(int, ImmutableArray<IEffect>)>();
                                dependencies = true;
                            }
                            results.AddRange(dependencies2);
                        }
                    }
                }

                if (results != null)
                {
                    var index = random.Next(results.Count, ref random);
                    var result = results[index];

                    var card = CardService.GetCard(state, result.Item1);
                    // Same modifier rule as the random player card strategy: 0 for global
                    // conditions, -0.25 otherwise.
                    var depOnDifficultyProbabilityResult = card.CardType == CardType.GlobalCondition ? 0 : -0.25;
                    var anotherDependencyEffect = new DependencyOnCharacterEffect(depOnDifficultyProbabilityResult, result.Item1);
                    effects = result.Item2.Add(anotherDependencyEffect);

                    return (result.Item1, effects, random);
                }
            }

            return (-1, effects, random);
        }

        /// <summary>
        /// Every IDependencyDefiningEffect in the new card's effects must accept the source first.
        /// After that, a LocalCondition target can only depend on a player-owned Location. For
        /// sources not in hand, a table keyed by owner and source type rejects certain target
        /// types; for example, a player-owned Unit source allows a GlobalCondition target but not a
        /// Unit, Character or Location.
        /// </summary>
        private bool AreCompatible(Card source, CardType targetCardType, ImmutableArray<IEffect> effects)
        {
            for (var i = 0; i < effects.Length; ++i)
            {
                if (effects[i] is IDependencyDefiningEffect defining)
                {
                    if (!defining.AreCompatible(source, targetCardType, effects, ServiceProvider))
                    {
                        return false;
                    }
                }
            }

            if (targetCardType == CardType.LocalCondition)
            {
                return source.CardType == CardType.Location && source.IsOwnedByPlayer;
            }

            if (source.Zone != CardZone.Hand)
            {
                if (source.IsOwnedByPlayer)
                {
                    if (source.CardType == CardType.Unit)
                    {
                        switch (targetCardType)
                        {
                            case CardType.Unit:
                            case CardType.Character:
                                return false;
                        }
                        return targetCardType != CardType.LocalCondition && targetCardType != CardType.Location;
                    }
                    else if (source.CardType == CardType.Location)
                    {
                        switch (targetCardType)
                        {
                            case CardType.Location:
                            case CardType.Character:
                                return false;
                        }
                        return targetCardType != CardType.LocalCondition;
                    }
                    else if (source.CardType == CardType.LocalCondition)
                    {
                        switch (targetCardType)
                        {
                            case CardType.Location:
                            case CardType.Character:
                                return false;
                        }
                        return targetCardType != CardType.LocalCondition;
                    }
                }
                else
                {
                    // Sources not owned by the player use a different table: a Location rejects
                    // only Character and Location targets, while a LocalCondition also rejects
                    // Unit targets.
                    if (source.CardType == CardType.Unit)
                    {
                        return targetCardType != CardType.Character && targetCardType != CardType.LocalCondition && targetCardType != CardType.Location;
                    }

                    if (source.CardType == CardType.Location)
                    {
                        return targetCardType != CardType.Character && targetCardType != CardType.Location;
                    }

                    if (source.CardType == CardType.LocalCondition)
                    {
                        return targetCardType != CardType.Character && targetCardType != CardType.LocalCondition && targetCardType != CardType.Location && targetCardType != CardType.Unit;
                    }
                }
            }

            // Reached for sources in hand and for source types the table does not list, such as
            // Characters and global conditions.
            return true;
        }
    }
}
