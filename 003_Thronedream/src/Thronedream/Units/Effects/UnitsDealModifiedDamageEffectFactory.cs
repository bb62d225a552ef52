/*
 * Builds UnitsDealModifiedDamageEffect candidates for effect synthesis, either as a bonus for
 * player units or as a change for threat units, depending on the flag set at construction.
 * CreateEffects bounds the amount and hands EffectFactoryHelper a value function and an effect
 * constructor. GetValue converts an amount into a value through UnitService, using multipliers
 * read from console variables on each call.
 */
using System;
using System.Collections.Generic;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using System.Linq;

namespace Telmetra.Thronedream.Model.Units.Effects
{
    internal class UnitsDealModifiedDamageEffectFactory : IEffectFactory
    {
        private readonly IUnitService UnitService;
        private readonly IThreatService ThreatService;
        private readonly IConsoleVariables ConsoleVariables;
        private readonly bool IsBonusToPlayerUnits;
    
        public UnitsDealModifiedDamageEffectFactory(IUnitService unitService, IThreatService threatService, IConsoleVariables consoleVariables, bool isBonusToPlayerUnits)
        {
            UnitService = unitService;
            ThreatService = threatService;
            ConsoleVariables = consoleVariables;
            IsBonusToPlayerUnits = isBonusToPlayerUnits;
        }
    
        public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            // Only one such effect is allowed among the peer effects, so if one is already present
            // no candidates are produced.
            if (effectContext.PeerEffects.Any(e => e is UnitsDealModifiedDamageEffect))
                return new List<IEffect>();
    
            int maxAmount = 10;
            if (IsBonusToPlayerUnits)
            {
                double currentThreat = ThreatService.GetThreatValueRange(effectContext.State).Item1;
                // For the player bonus, the upper amount comes from the lower bound of the threat
                // range. That bound is negated before conversion to strength, and the result is
                // floored to an int.
                maxAmount = (int)Math.Floor(UnitService.CalculateStrength(-currentThreat));
            }
    
            return EffectFactoryHelper.GetEffects(a => GetValue(a, IsBonusToPlayerUnits), minValue, maxValue, 
                    a => new UnitsDealModifiedDamageEffect(GetValue(a, IsBonusToPlayerUnits), a, IsBonusToPlayerUnits), 1, maxAmount)
                .ToList();
        }
    
        private double GetValue(int amount, bool isPlayerOwned)
        {
            if (isPlayerOwned)
            {
                float multiplier = ConsoleVariables.GetVar<PlayerUnitsDealModifiedDamageEffect_Value_AmountMultiplierConsoleVar>().Value;
                return UnitService.CalculateValue(amount * Math.Abs(multiplier)) * Math.Sign(multiplier);
            }

            float threatMultiplier = ConsoleVariables.GetVar<ThreatUnitsDealModifiedDamageEffect_Value_AmountMultiplierConsoleVar>().Value;
            float nonlinearScaling = ConsoleVariables.GetVar<ThreatUnitsDealModifiedDamageEffect_Value_NonlinearScalingConsoleVar>().Value;
            // Threat amounts grow faster than linearly. Amount 3 with scaling 0.5 gives 3 × (1 + 2
            // × 0.5) = 6, while amount 1 is unchanged for any scaling.
            float neutralizedAmount = amount * (1f + (amount - 1) * nonlinearScaling);
            // The multiplier's magnitude scales the amount, and its sign is applied afterwards to
            // the value, so a negative multiplier gives a negative value.
            return UnitService.CalculateValue(neutralizedAmount * Math.Abs(threatMultiplier)) * Math.Sign(threatMultiplier);
        }
    }
}
