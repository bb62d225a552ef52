/*
 * Builds candidate Bleed effects for effect synthesis. It returns nothing when a peer already
 * bleeds. Otherwise it offers amounts from 1 to 16 through EffectFactoryHelper, pricing each with
 * GetValue. GetValue reads two console variables at call time, so changes to them apply to the
 * next synthesis. The price also depends on whether the effect sits in the removable
 * threat-condition slot.
 */
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Thronedream.Model.Units.Effects
{
    internal class AtEOTColocatedUnitsTakeDamageEffectFactory : IEffectFactory
    {
        private readonly IUnitService UnitService;
        private readonly IConsoleVariables ConsoleVariables;

        /// <summary>
        /// The default of -2 is negative, and GetValue keeps that sign, so Bleed is priced as a
        /// cost rather than a benefit.
        /// </summary>
        [ConsoleVar("ThreatLocalCondition_UnitsHereTakeEOTDmg_ValueMultiplier", -2f, "The value / cost of is X multiplied by this value.")]
        class ValueMultiplierConsoleVar : ConsoleVariableFloat { }
        [ConsoleVar("ThreatLocalCondition_UnitsHereTakeEOTDmg_ValueMultiplier_NonRemovable", 2.5f, "The relative value of this effect when it is not paired with a remove effect.")]
        class NonRemovableMultiplierConsoleVar : ConsoleVariableFloat { }

        public AtEOTColocatedUnitsTakeDamageEffectFactory(
            IUnitService unitService, 
            IConsoleVariables consoleVariables)
        {
            this.UnitService = unitService;
            this.ConsoleVariables = consoleVariables;
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            // Don't add a double bleeding effect
            var exists = effectContext.PeerEffects.Any(e => e is AtEOTColocatedUnitsTakeDamageEffect);
            // A peer list that already holds a Bleed effect yields an empty list, so two Bleeds
            // never stack on one card.
            if(exists)
            {
                return new();
            }

            // Every location other than the removable ongoing one counts as non-removable and gets
            // the extra multiplier.
            var isRemovable = effectContext.Location == EffectLocation.Threat_ConditionLocal_Ongoing_Removable;

            var effects = EffectFactoryHelper.GetEffects(
                (int a) => GetValue(a, isRemovable),
                minValue, 
                maxValue,
                (int a) => new AtEOTColocatedUnitsTakeDamageEffect(GetValue(a, isRemovable), a), 
                1, 
                16);
            return effects.ToList();
        }

        /// <summary>
        /// Example with the default console values (multiplier -2, non-removable 2.5, strength
        /// value 1.25, scaling 1) and amount 3. Removable: CalculateValue(6) = 7.5, and the sign of
        /// -2 gives -7.5. Non-removable: the multiplier becomes -5, CalculateValue(15) = 18.75,
        /// giving -18.75.
        /// </summary>
        private double GetValue(int amount, bool isRemovable)
        {
            var multiplier = ConsoleVariables.GetVar<ValueMultiplierConsoleVar>().Value;
            if(!isRemovable)
            {
                multiplier *= ConsoleVariables.GetVar<NonRemovableMultiplierConsoleVar>().Value;
            }

            var cost = UnitService.CalculateValue(amount * Math.Abs(multiplier)) * Math.Sign(multiplier);
            return cost;
        }
    }
}
