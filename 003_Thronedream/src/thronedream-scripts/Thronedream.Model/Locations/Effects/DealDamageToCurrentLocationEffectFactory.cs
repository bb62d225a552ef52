/*
 * Produces DealDamageToCurrentLocationEffect candidates with amounts from 1 to 32, keeping those
 * whose value lies within [minValue, maxValue]. Values come from a console-variable multiplier
 * passed through the unit service.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Locations.Effects
{
    internal class DealDamageToCurrentLocationEffectFactory : IEffectFactory
    {
        private readonly IUnitService UnitService;
        private readonly ValueMultiplierConsoleVar ValueMultiplier;

        [ConsoleVar("Locations_DealDamageToCurrentLocation_ValueMultiplier", -1f, "This is the value of one point of damage to the current location (from a threat condition).")]
        private class ValueMultiplierConsoleVar : ConsoleVariableFloat
        {
        }

        public DealDamageToCurrentLocationEffectFactory(IUnitService unitService, IConsoleVariables consoleVariables)
        {
            UnitService = unitService;
            ValueMultiplier = consoleVariables.GetVar<ValueMultiplierConsoleVar>();
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            // At most one such effect per card: if a peer already has one, no candidates are
            // produced.
            if (effectContext.PeerEffects.Any(e => e is DealDamageToCurrentLocationEffect))
            {
                return new List<IEffect>();
            }
            return EffectFactoryHelper.GetEffects(GetValue,
                minValue, maxValue,
                amount => new DealDamageToCurrentLocationEffect(GetValue(amount), amount),
                minAmount: 1, maxAmount: 32).ToList();
        }

        /// <summary>
        /// The result is -CalculateValue(amount * -multiplier). With the default of -1, an amount
        /// of 4 passes 4 to CalculateValue and returns its negation. This matches the sign handling
        /// in the other location-damage factory.
        /// </summary>
        private double GetValue(int amount)
        {
            var amountValue = amount * -ValueMultiplier.Value;
            var valueOfLocationDamage = UnitService.CalculateValue(amountValue);
            return -valueOfLocationDamage;
        }
    }
}
