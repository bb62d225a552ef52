/*
 * Generates weighted candidate effects that shift one player character's loyalty by -2, -1 or +1.
 * Candidates come from GetCharacters, which returns every player character on the board, or only
 * player characters near the peers' cards at Threat_Action locations that have specific-card peer
 * effects. A character already targeted by a peer ModifySpecificCharacterLoyaltyEffect is skipped.
 * Each amount is then filtered by loyalty limits, trajectory and location, priced from two console
 * variables, and kept only if the price falls inside the requested range. Weights come from the
 * character's trajectory and, at Threat_Action, are multiplied by proximity weights for that
 * character's board position.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Utility;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Characters.Loyalty
{
    /// <summary>
    /// Tunable price of a -1 change, with a declared default of -3; the -2 price is derived from
    /// it.
    /// </summary>
    [ConsoleVar("Loyalty_ValueOfMinusOne", -3f, "The value of a character getting -1 loyalty, for all effects except Appealing and Repulsive.")]
    internal class LoyaltyValueOfMinusOne : ConsoleVariableFloat
    { }

    /// <summary>
    /// Tunable price of a +1 change, with a declared default of 3.
    /// </summary>
    [ConsoleVar("Loyalty_ValueOfPlusOne", 3f, "The value of a character getting +1 loyalty, for all effects except Appealing and Repulsive.")]
    internal class LoyaltyValueOfPlusOne : ConsoleVariableFloat
    { }

    internal class ModifySpecificCharacterLoyaltyEffectFactory : IWeightedEffectFactory
    {
        // There really isn't any point to using corrupted as a negative
        // effect to a character, so we just multiply by the same amount to
        // make sure that it's equalized at least.
        private const double LoyaltyValueOfMinusTwoMultiplier = 3;

        private readonly IGameParameters GameParameters;
        private readonly IZoneService ZoneService;
        private readonly ISpecificCardEffectProximityService SpecificCardEffectProximityService;
        private readonly ProximityToPivotalThreatsWeighter ProximityToPivotalThreatsWeighter;
        /// <summary>
        /// Fixed at construction; decides whether every effect built here carries the EventEffect
        /// or the Default core type.
        /// </summary>
        private readonly bool IsEventEffect;
        private readonly LoyaltyValueOfMinusOne LoyaltyValueOfMinusOne;
        private readonly LoyaltyValueOfPlusOne LoyaltyValueOfPlusOne;

        public ModifySpecificCharacterLoyaltyEffectFactory(
            IGameParameters gameParameters,
            IZoneService zoneService,
            ISpecificCardEffectProximityService specificCardEffectProximityService,
            ProximityToPivotalThreatsWeighter proximityToPivotalThreatsWeighter,
            IConsoleVariables consoleVariables,
            bool isEventEffect)
        {
            this.GameParameters = gameParameters;
            ZoneService = zoneService;
            SpecificCardEffectProximityService = specificCardEffectProximityService;
            ProximityToPivotalThreatsWeighter = proximityToPivotalThreatsWeighter;
            IsEventEffect = isEventEffect;
            LoyaltyValueOfMinusOne = consoleVariables.GetVar<LoyaltyValueOfMinusOne>();
            LoyaltyValueOfPlusOne = consoleVariables.GetVar<LoyaltyValueOfPlusOne>();
        }

        public List<Weighted<IEffect>> CreateWeightedEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            var effects = new List<Weighted<IEffect>>();

            var characters = GetCharacters(effectContext);

            // Computed only at Threat_Action, where it is indexed like characters so that
            // characterWeights[i] belongs to characters[i]; the weighter is called with maxWeight
            // 6.
            var characterWeights = effectContext.Location == EffectLocation.Threat_Action ? ProximityToPivotalThreatsWeighter.GetWeights(effectContext.State, characters.Select(l => l.BoardPosition).ToArray(), weightAlsoLinked: false, maxWeight: 6).ToList() : null;

            // With the default -3 this gives -9; it is computed once, outside the loop.
            var minusTwoValue = LoyaltyValueOfMinusOne.Value * LoyaltyValueOfMinusTwoMultiplier;

            for (int i = 0; i < characters.Length; i++)
            {
                var character = characters[i];

                // Keeps each character to at most one loyalty change of this kind per synthesis.
                if (effectContext.PeerEffects.Any(x => IsSimilarEffect(x, character)))
                {
                    continue;
                }

                // Tries -2, -1 and +1; zero is skipped below, so +1 is the only non-negative
                // amount that gets through.
                for (int amount = -2; amount <= 1; amount++)
                {
                    if (amount == 0)
                    {
                        continue;
                    }

                    // Can't give extra loyalty to a character at max loyalty or remove loyalty from a character at min loyalty
                    if (amount == -2 && character.Loyalty <= 1)
                    {
                        continue;
                    }
                    // Event loyalty locations never offer -2.
                    if (amount == -2 && effectContext.Location == EffectLocation.Event_LoyaltyEffect)
                    {
                        continue;
                    }
                    // Combined with the check above, Devoted characters need loyalty 2 or more for
                    // -2, and every other trajectory needs 3 or more.
                    if (amount == -2 && character.CharacterTrajectory != CharacterTrajectory.Devoted && character.Loyalty <= 2)
                    {
                        continue;
                    }
                    // Only +1 reaches here with amount >= 0, so this stops raising a character
                    // already at the game's maximum loyalty.
                    if (amount >= 0 && character.Loyalty >= GameParameters.MaxCharacterLoyalty)
                    {
                        continue;
                    }
                    // Corruptible characters are only ever offered +1.
                    if (amount <= 0 && character.CharacterTrajectory == CharacterTrajectory.Corruptible)
                    {
                        continue;
                    }
                    // Devoted characters are only ever offered -1 or -2.
                    if (amount >= 0 && character.CharacterTrajectory == CharacterTrajectory.Devoted)
                    {
                        continue;
                    }

                    double value;
                    if (amount == -1)
                    {
                        value = LoyaltyValueOfMinusOne.Value;
                    }
                    else if (amount == -2)
                    {
                        value = minusTwoValue;
                    }
                    else
                    {
                        value = LoyaltyValueOfPlusOne.Value;
                    }

                    // Inclusive range check: with the default prices, a range of -5 to 5 admits -3
                    // and +3 but drops -9.
                    if (minValue > value || value > maxValue)
                    {
                        continue;
                    }

                    var effect = new ModifySpecificCharacterLoyaltyEffect(
                        value,
                        amount,
                        character.ID,
                        IsEventEffect ? ModifySpecificCharacterLoyaltyEffectCore.EffectTypeEnum.EventEffect : ModifySpecificCharacterLoyaltyEffectCore.EffectTypeEnum.Default);

                    double weight;
                    // The Stubborn weight shrinks as the candidate count grows: with 4 characters
                    // each gets 0.25, while NoTrajectory gets 1 and every other trajectory, such
                    // as Devoted or Corruptible, gets 2.
                    if (character.CharacterTrajectory == CharacterTrajectory.Stubborn)
                    {
                        weight = 1.0 / characters.Length;
                    }
                    else if (character.CharacterTrajectory == CharacterTrajectory.NoTrajectory)
                    {
                        weight = 1;
                    }
                    else
                    {
                        weight = 2;
                    }

                    if (characterWeights != null)
                    {
                        // The proximity weight multiplies the trajectory weight; for example, a
                        // Devoted character with proximity weight 3 ends at 6.
                        weight *= characterWeights[i];
                    }

                    effects.Add(new Weighted<IEffect>(
                        effect,
                        weight
                    ));
                }
            }

            return effects;
        }

        /// <summary>
        /// Returns the characters this factory may target. It falls back to all player board
        /// characters whenever there are no peer effects, the location is not Threat_Action, or no
        /// peer names a specific card.
        /// </summary>
        private System.Collections.Immutable.ImmutableArray<Card> GetCharacters(EffectSynthesisContext context)
        {
            if (context.Location != EffectLocation.Threat_Action || context.PeerEffects.Count == 0)
            {
                return this.ZoneService.GetCards(context.State, CardType.Character, CardZone.Board, CardOwnershipQuery.Player);
            }

            var specificCardEffects = context.PeerEffects.OfType<ISpecificCardEffect>().ToArray();
            if (specificCardEffects.Length == 0)
            {
                return this.ZoneService.GetCards(context.State, CardType.Character, CardZone.Board, CardOwnershipQuery.Player);
            }

            // At Threat_Action the candidates narrow to cards near those the peer effects target,
            // keeping only player-owned characters.
            var nearbyCards = this.SpecificCardEffectProximityService.GetNearbyCards(context.State, specificCardEffects);
            // Created only once a match is found; with no match an empty array is returned, rather
            // than falling back to all characters.
            List<Card>? nearbyCharacters = null;
            for (int i = 0; i < nearbyCards.Length; i++)
            {
                var card = nearbyCards[i];
                if (card.CardType == CardType.Character && card.IsOwnedByPlayer)
                {
                    if (nearbyCharacters == null)
                    {
                        nearbyCharacters = new List<Card>();
                    }
                    nearbyCharacters.Add(card);
                }
            }

            if (nearbyCharacters == null)
                return System.Collections.Immutable.ImmutableArray<Card>.Empty;

            return System.Collections.Immutable.ImmutableArray.ToImmutableArray(nearbyCharacters);
        }

        /// <summary>
        /// Treats any peer loyalty change aimed at the same character ID as a duplicate, whatever
        /// its amount.
        /// </summary>
        private static bool IsSimilarEffect(IEffect x, Card character) => x is ModifySpecificCharacterLoyaltyEffect mx && mx.SpecificCardID == character.ID;
    }
}
