/*
 * Generates candidate Burn Down X effects for effect synthesis by passing a value function, the
 * requested value range and a constructor to EffectFactoryHelper.GetEffects. The value per X is a
 * console-tunable multiplier, default -2, so the effect counts as a cost. It is multiplied again,
 * by default 2, when the effect is placed anywhere other than the removable ongoing local threat
 * slot. GetValue serves both the range filtering and the value stored on each effect, so the two
 * always agree.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.StateChanges;
using Telmetra.Thronedream.Model.Story;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Locations.Effects
{
    internal class AtEndOfTurnDealXDamageToLocationRemovingFromPlayWhenZeroEffectFactory : IEffectFactory
    {
        private readonly IConsoleVariables ConsoleVariables;

        [ConsoleVar("ThreatLocalCondition_LocationTakesEOTDmg_ValueMultiplier", -2f,
            "The value / cost of is X multiplied by this value.")]
        private class ValueMultiplierConsoleVar : ConsoleVariableFloat
        {
        }

        [ConsoleVar("ThreatLocalCondition_LocationTakesEOTDmg_ValueMultiplier_NonRemovable", 2f,
            "The relative value of this effect when it is not paired with a remove effect.")]
        private class NonRemovableMultiplierConsoleVar : ConsoleVariableFloat
        {
        }

        public AtEndOfTurnDealXDamageToLocationRemovingFromPlayWhenZeroEffectFactory(IConsoleVariables consoleVariables)
        {
            ConsoleVariables = consoleVariables;
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            // No candidates are returned when a Burn Down effect is already among the peers, so a
            // card cannot end up with two.
            if (effectContext.PeerEffects.Any(
                e => e is AtEndOfTurnDealXDamageToLocationRemovingFromPlayWhenZeroEffect
                ))
            {
                return new List<IEffect>();
            }

            // Only the removable ongoing local threat slot counts as removable; every other slot
            // gets the non-removable multiplier as well.
            bool isRemovable = effectContext.Location == EffectLocation.Threat_ConditionLocal_Ongoing_Removable;

            return EffectFactoryHelper.GetEffects(
                a => GetValue(a, isRemovable),
                minValue,
                maxValue,
                a => new AtEndOfTurnDealXDamageToLocationRemovingFromPlayWhenZeroEffect(
                    GetValue(a, isRemovable),
                    a), 1, 16).ToList();
        }

        private double GetValue(int amount, bool isRemovable)
        {
            // Both console variables are read on every call, so tuning them affects the next
            // synthesis without rebuilding the factory.
            float valueMultiplier = ConsoleVariables.GetVar<ValueMultiplierConsoleVar>().Value;

            if (!isRemovable)
            {
                valueMultiplier *= ConsoleVariables.GetVar<NonRemovableMultiplierConsoleVar>().Value;
            }

            // With the defaults, X = 3 removable gives 3 * -2 = -6, and X = 3 non-removable gives
            // 3 * -2 * 2 = -12.
            return amount * valueMultiplier;
        }
    }
}
