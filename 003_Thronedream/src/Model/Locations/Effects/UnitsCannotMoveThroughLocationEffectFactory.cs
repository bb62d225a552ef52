/*
 * Offers the blocking location effect during effect synthesis, in its all-units or player-only
 * form. Each form's value comes from a console variable, with defaults of -5 for all units and -6
 * for player only. A form is created only when its value lies inside the requested range, so one
 * call can return zero, one or both forms. Nothing is returned if a peer effect already blocks
 * movement.
 */
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Thronedream.Model.Locations.Effects
{
    internal class UnitsCannotMoveThroughLocationEffectFactory : IEffectFactory
    {
        private readonly PlayerOnlyValueConsoleVar PlayerOnlyValueVar;
        private readonly AllUnitsValueConsoleVar AllUnitsValueVar;

        public UnitsCannotMoveThroughLocationEffectFactory(
            IConsoleVariables consoleVariables)
        {
            PlayerOnlyValueVar = consoleVariables.GetVar<PlayerOnlyValueConsoleVar>();
            AllUnitsValueVar = consoleVariables.GetVar<AllUnitsValueConsoleVar>();
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            var effects = new List<IEffect>();

            // If the peers already have this effect, then we don't allow it to be generated again
            var hasUnitsCannotMoveThroughLocationEffect = effectContext.PeerEffects.Any(e => (e is UnitsCannotMoveThroughLocationEffect));
            if (hasUnitsCannotMoveThroughLocationEffect)
            {
                // Returns an empty list rather than null, so callers can always iterate the
                // result.
                return effects;
            }

            // The range is open at the minimum and closed at the maximum. With the default of -5,
            // a range from -6 to -5 includes it, because -6 < -5 and -5 >= -5. A range from -5 to
            // -4 excludes it, because -5 is not less than -5.
            if (minValue < AllUnitsValueVar.Value &&
                maxValue >= AllUnitsValueVar.Value)
            {
                // Create the effect
                var effect = new UnitsCannotMoveThroughLocationEffect(AllUnitsValueVar.Value, effectsPlayerUnits: true, effectsThreatUnits: true);
                effects.Add(effect);
            }
            // This check does not depend on the one above. A range from -7 to -5 holds both
            // defaults, -5 and -6, so both forms are added.
            if (minValue < PlayerOnlyValueVar.Value &&
                maxValue >= PlayerOnlyValueVar.Value)
            {
                // Create the effect
                var effect = new UnitsCannotMoveThroughLocationEffect(PlayerOnlyValueVar.Value, effectsPlayerUnits: true, effectsThreatUnits: false);
                effects.Add(effect);
            }

            return effects;
        }

        /// <summary>
        /// The value is read through the console variables service when the factory is built, so
        /// changes are seen through the stored variable object.
        /// </summary>
        [ConsoleVar("UnitsCannotMoveThroughLocation_PlayerOnly_Value", -6f, "This is the value of the threat local condition effect that stops player units from moving into and out of a location.")]
        private class PlayerOnlyValueConsoleVar : ConsoleVariableFloat { }
        [ConsoleVar("UnitsCannotMoveThroughLocation_AllUnits_Value", -5f, "This is the value of the threat local condition effect that stops all units from moving into and out of a location.")]
        private class AllUnitsValueConsoleVar : ConsoleVariableFloat { }
    }
}
