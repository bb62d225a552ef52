/*
 * Synthesizes DealDamageOnMoveEffect candidates, pricing each amount with a multiplier chosen by
 * effect location from console variables. No candidates are made when a peer effect already is one
 * of these or is anti-aggressively themed. Amounts from 1 to 32 go to EffectFactoryHelper, which
 * keeps those whose value fits minValue..maxValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects
{
	internal class DealDamageOnMoveEffectFactory : IEffectFactory
	{
		#region Console Variables

		/// <summary>
		/// Player and character defaults are positive, so the effect adds value there; the threat
		/// default is negative, so on threat units it costs.
		/// </summary>
		[ConsoleVar("DealDamageOnMove_OnPlayerUnit_ValueMultiplier", 2f, "Multiplier for the value/cost of the Deal Damage on Move effect (per X) on player units.")]
		private class PlayerUnit_ValueMultiplierConsoleVar : ConsoleVariableFloat { }

		[ConsoleVar("DealDamageOnMove_OnThreatUnit_ValueMultiplier", -1.1f, "Multiplier for the value/cost of the Deal Damage on Move effect (per X) on threat units.")]
		private class ThreatUnit_ValueMultiplierConsoleVar : ConsoleVariableFloat { }

		[ConsoleVar("DealDamageOnMove_OnCharacter_ValueMultiplier", 2f, "Multiplier for the value/cost of the Deal Damage on Move effect (per X) on characters.")]
		private class Character_ValueMultiplierConsoleVar : ConsoleVariableFloat { }

		private readonly PlayerUnit_ValueMultiplierConsoleVar PlayerUnit_ValueMultiplier;
		private readonly ThreatUnit_ValueMultiplierConsoleVar ThreatUnit_ValueMultiplier;
		private readonly Character_ValueMultiplierConsoleVar Character_ValueMultiplier;

		#endregion

		private readonly IUnitService UnitService;

		public DealDamageOnMoveEffectFactory(IUnitService unitService, IConsoleVariables consoleVariables)
		{
			this.UnitService = unitService;

			this.PlayerUnit_ValueMultiplier = consoleVariables.GetVar<PlayerUnit_ValueMultiplierConsoleVar>();
			this.ThreatUnit_ValueMultiplier = consoleVariables.GetVar<ThreatUnit_ValueMultiplierConsoleVar>();
			this.Character_ValueMultiplier = consoleVariables.GetVar<Character_ValueMultiplierConsoleVar>();
		}

		#region Factory

		public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
		{
			if (effectContext.PeerEffects.Any(e => e is DealDamageOnMoveEffect 
				|| IAntiAggressivelyThemedEffect.IsAntiAggressivelyThemed(e)))
			{
				return new List<IEffect>();
			}

			// Only the three planning and threat unit or character locations have a multiplier;
			// any other location throws.
			var multiplier = effectContext.Location switch
			{
				EffectLocation.Threat_Unit => this.ThreatUnit_ValueMultiplier.Value,
				EffectLocation.Planning_Unit => this.PlayerUnit_ValueMultiplier.Value,
				EffectLocation.Planning_Character => this.Character_ValueMultiplier.Value,
				_ => throw new InvalidOperationException($"{nameof(DealDamageOnMoveEffectFactory)} can only be used for Planning Character or Unit Abilities effects."),
			};

			// Amount bounds 1 and 32 are fixed here and do not depend on any unit's strength.
			return EffectFactoryHelper.GetEffects(
				amount => this.GetValue(amount, multiplier),
				minValue,
				maxValue,
				amount => new DealDamageOnMoveEffect(this.GetValue(amount, multiplier), amount),
				1,
				32).ToList();
		}

		/// <summary>
		/// Same sign-preserving scheme as the damage-unit factory: amount 3 at multiplier -1.1
		/// gives -CalculateValue(3.3).
		/// </summary>
		private double GetValue(int amount, double multiplier)
		{
			return this.UnitService.CalculateValue((double)amount * Math.Abs(multiplier)) * Math.Sign(multiplier);
		}

		#endregion
	}
}
