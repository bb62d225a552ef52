/*
 * Builds candidate repair effects for the player's board locations during effect synthesis,
 * keeping those whose value falls inside a requested range. It asks the zone service for location
 * cards, filters them, and passes a value function and an effect builder to EffectFactoryHelper
 * for each remaining card. The value of a repair grows with the amount repaired and is converted
 * by the unit service.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Locations.Effects;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Zones;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Thronedream.Model.Locations.Effects
{
    internal class RepairSpecificLocationEventEffectFactory : IEffectFactory
    {
        private readonly IGameParameters GameParameters;
        private readonly IZoneService ZoneService;
        private readonly IUnitService UnitService;
        private readonly ILocationService LocationService;

        public RepairSpecificLocationEventEffectFactory(
            IGameParameters gameParameters,
            IZoneService zoneService,
            IUnitService unitService,
            ILocationService locationService)
        {
            GameParameters = gameParameters;
            this.ZoneService = zoneService;
            this.UnitService = unitService;
            LocationService = locationService;
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            var effects = new List<IEffect>();

            var cards = ZoneService.GetCards(effectContext.State, CardType.Location, CardZone.Board, CardOwnershipQuery.Player);
            foreach (var card in cards)
            {
                // A location is skipped if it cannot be repaired or if a peer effect already
                // repairs the same card ID, so one synthesis pass never targets the same location
                // twice.
                if (LocationService.CanBeRepaired(effectContext.State, card) && !(effectContext.PeerEffects.Any(e => e is RepairSpecificLocationEventEffect sle && sle.SpecificCardID == card.ID)))
                {
                    // The amount bounds passed are 1 and the card's current damage. Each effect
                    // stores its value, its amount, the card ID and the board position captured
                    // now.
                    var subEffects = EffectFactoryHelper.GetEffects(a => GetValue(a), minValue, maxValue, a => new RepairSpecificLocationEventEffect(GetValue(a), a, card.ID, card.BoardPosition), 1, card.Damage);
                    effects.AddRange(subEffects);
                }
            }

            return effects;
        }

        private double GetValue(int amount)
        {
            // The amount is scaled linearly before conversion. For example, an amount of 3 gives
            // three times RepairLocationEffect_Value_AmountMultiplier, which is then passed to
            // UnitService.CalculateValue.
            var baseValue = amount * GameParameters.RepairLocationEffect_Value_AmountMultiplier;
            return UnitService.CalculateValue(baseValue);
        }
    }
}
