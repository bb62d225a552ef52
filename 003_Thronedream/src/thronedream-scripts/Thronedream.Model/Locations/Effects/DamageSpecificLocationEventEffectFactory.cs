/*
 * Builds weighted candidate DamageSpecificLocationEventEffects, one set per player-owned location
 * on the board. It first narrows the locations through GetLocations. For threat actions it also
 * looks up a proximity weight for each location's board position. It then skips locations that are
 * excluded, already targeted or fully damaged. Each remaining location gets every damage amount
 * whose value fits within [minValue, maxValue]. Values come from GetValue, which scales the amount
 * by a console-variable multiplier.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Telmetra.Utility;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Locations.Effects
{
    internal class DamageSpecificLocationEventEffectFactory : IWeightedEffectFactory
    {
        private readonly IZoneService ZoneService;
        private readonly ILocationService LocationService;
        private readonly IUnitService UnitService;
        private readonly ISpecificCardEffectProximityService SpecificCardEffectProximityService;
        private readonly ValueMultiplierConsoleVar ValueMultiplier;
        private readonly ProximityToPivotalThreatsWeighter ProximityToPivotalThreatsWeighter;

        /// <summary>
        /// The default is -1. GetValue multiplies each damage point by this value.
        /// </summary>
        [ConsoleVar("Locations_DamageFromEvent_ValueMultiplier", -1f, "This is the value of one point of damage from an event.")]
        private class ValueMultiplierConsoleVar : ConsoleVariableFloat
        {
        }

        public DamageSpecificLocationEventEffectFactory(IZoneService zoneService, ILocationService locationService, IUnitService unitService,
            ISpecificCardEffectProximityService specificCardEffectProximityService, IConsoleVariables consoleVariables,
            ProximityToPivotalThreatsWeighter proximityToPivotalThreatsWeighter)
        {
            ZoneService = zoneService;
            LocationService = locationService;
            UnitService = unitService;
            SpecificCardEffectProximityService = specificCardEffectProximityService;
            ProximityToPivotalThreatsWeighter = proximityToPivotalThreatsWeighter;
            ValueMultiplier = consoleVariables.GetVar<ValueMultiplierConsoleVar>();
        }

        /// <summary>
        /// The weights list is read with the same index i as locations. It therefore relies on
        /// GetWeights returning one weight per position, in the same order as the positions passed
        /// in.
        /// </summary>
        public List<Weighted<IEffect>> CreateWeightedEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            var results = new List<Weighted<IEffect>>();

            var locations = GetLocations(effectContext);

            // Weights are computed only for Threat_Action contexts. Otherwise the list is null and
            // every effect gets weight 1.
            var weights = effectContext.Location == EffectLocation.Threat_Action
                ? ProximityToPivotalThreatsWeighter.GetWeights(effectContext.State, locations.Select(l => l.BoardPosition).ToArray()).ToList()
                : null;

            for (int i = 0; i < locations.Length; i++)
            {
                var loc = locations[i];
                // In a threat action, home locations are never offered as targets.
                if (effectContext.Location == EffectLocation.Threat_Action && LocationService.IsHomeLocation(loc))
                {
                    continue;
                }

                // Skips a location that another damage effect on the same card already targets, so
                // no card damages one location twice.
                if (effectContext.PeerEffects.Any(e => e is DamageSpecificLocationEventEffect effect && effect.SpecificCardID == loc.ID))
                {
                    continue;
                }

                // A location with no damage left to take is skipped. Otherwise the amounts would
                // range from 1 to zero or below.
                var maxDamageThatCanBeDealt = LocationService.CalculateMaxDamageThatCanBeDealtToLocation(loc);
                if (loc.Damage >= maxDamageThatCanBeDealt)
                {
                    continue;
                }

                // Amounts run from 1 up to the remaining capacity. For example, a maximum of 5
                // with 3 damage already taken allows amounts 1 and 2, kept only where GetValue
                // falls within the bounds.
                var effects = EffectFactoryHelper.GetEffects(a => GetValue(a), minValue, maxValue,
                    a => new DamageSpecificLocationEventEffect(GetValue(a), a, loc.ID, loc.BoardPosition),
                    minAmount: 1, maxAmount: maxDamageThatCanBeDealt - loc.Damage);
                var weight = weights?[i] ?? 1;
                for (var j = 0; j < effects.Length; j++)
                {
                    var effect = effects[j];
                    results.Add(new Weighted<IEffect>(effect, weight));
                }
            }

            return results;
        }

        /// <summary>
        /// Outside threat actions, or when there are no peer effects or none of them targets a
        /// specific card, every player location on the board is returned. Otherwise only
        /// player-owned locations near those peers' cards are returned, possibly none.
        /// </summary>
        private ImmutableArray<Card> GetLocations(EffectSynthesisContext context)
        {
            if (context.Location != EffectLocation.Threat_Action || context.PeerEffects.Count == 0)
            {
                return ZoneService.GetCards(context.State, CardType.Location, CardZone.Board, CardOwnershipQuery.Player);
            }

            var otherSpecificCardEffects = context.PeerEffects.OfType<ISpecificCardEffect>().ToArray();
            if (otherSpecificCardEffects.Length == 0)
            {
                return ZoneService.GetCards(context.State, CardType.Location, CardZone.Board, CardOwnershipQuery.Player);
            }

            var nearbyPlayerLocations = SpecificCardEffectProximityService.GetNearbyCards(context.State, otherSpecificCardEffects);
            // The list is created only when the first match is found. If nothing matches, a shared
            // empty array is returned.
            List<Card>? cardBag = null;
            for (int i = 0; i < nearbyPlayerLocations.Length; i++)
            {
                var card = nearbyPlayerLocations[i];
                if (card.CardType == CardType.Location && card.IsOwnedByPlayer)
                {
                    cardBag ??= new List<Card>();
                    cardBag.Add(card);
                }
            }
            
            return cardBag != null ? cardBag.ToImmutableArray() : ImmutableArray<Card>.Empty;
        }

        /// <summary>
        /// The result is -CalculateValue(-amount * multiplier). With the default of -1 and amount
        /// 3, CalculateValue receives 3 and the result is its negation.
        /// </summary>
        private double GetValue(int amount)
        {
            var amountValue = amount * ValueMultiplier.Value;
            var valueOfLocationDamage = UnitService.CalculateValue(-amountValue);
            return -valueOfLocationDamage;
        }
    }
}
