/*
 * Builds weighted DamageSpecificUnitEffect candidates for effect synthesis, one group per eligible
 * unit on the side fixed at construction. GetUnits supplies candidate units, which are then
 * filtered by act-goal rules for pivotal events, duplicate names among threat units and existing
 * peer effects on the same card. EffectFactoryHelper produces the amounts that fit
 * minValue..maxValue, and each amount is priced through GetValue with the side's console-variable
 * multiplier. In Threat_Action, per-unit weights come from ProximityToPivotalThreatsWeighter, in
 * the same order as the units array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.Utility;
using System.Collections.Immutable;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Acts.Goals;
using System.Numerics;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Acts;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects
{
	internal class DamageSpecificUnitEffectFactory : IWeightedEffectFactory
	{
		#region Console Variables

		/// <summary>
		/// The negative default makes damaging a player unit a cost, while the positive threat
		/// default below makes it a benefit.
		/// </summary>
		[ConsoleVar("Units_DamagePlayerUnitInEvent_ValueMultiplier", -0.75f, "The value / cost of damaging a player unit in an event is X multiplied by this value.")]
		private class PlayerValueMultiplierConsoleVar : ConsoleVariableFloat { }

		[ConsoleVar("Units_DamageThreatUnitInEvent_ValueMultiplier", 0.75f, "The value / cost of damaging a threat unit in an event is X multiplied by this value.")]
		private class ThreatValueMultiplierConsoleVar : ConsoleVariableFloat { }

		#endregion

		private readonly IUnitService UnitService;
		private readonly IZoneService ZoneService;
		private readonly ISpecificCardEffectProximityService SpecificCardEffectProximityService;
		private readonly ProximityToPivotalThreatsWeighter ProximityToPivotalThreatsWeighter;
		/// <summary>
		/// Selects both the multiplier and which units qualify; units owned by the other side are
		/// skipped.
		/// </summary>
		private readonly bool IsUnitOwnedByPlayer;

		private readonly PlayerValueMultiplierConsoleVar PlayerValueMultiplier;
		private readonly ThreatValueMultiplierConsoleVar ThreatValueMultiplier;


		public DamageSpecificUnitEffectFactory(
			IUnitService unitService,
			IZoneService zoneService,
			ISpecificCardEffectProximityService specificCardEffectProximityService,
			ProximityToPivotalThreatsWeighter proximityToPivotalThreatsWeighter,
			IConsoleVariables consoleVariables,
			bool isUnitOwnedByPlayer)
		{
			this.UnitService = unitService;
			this.ZoneService = zoneService;
			this.SpecificCardEffectProximityService = specificCardEffectProximityService;
			this.ProximityToPivotalThreatsWeighter = proximityToPivotalThreatsWeighter;
			this.IsUnitOwnedByPlayer = isUnitOwnedByPlayer;

			this.PlayerValueMultiplier = consoleVariables.GetVar<PlayerValueMultiplierConsoleVar>();
			this.ThreatValueMultiplier = consoleVariables.GetVar<ThreatValueMultiplierConsoleVar>();
		}

		public List<Weighted<IEffect>> CreateWeightedEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
		{
			var multiplier = this.IsUnitOwnedByPlayer ? PlayerValueMultiplier.Value : ThreatValueMultiplier.Value;
			var list = new List<Weighted<IEffect>>();

			var units = GetUnits(effectContext);

			// Weights are computed from all units' positions in array order, so weights[index]
			// belongs to units[index]; outside Threat_Action the list is null and every weight
			// falls back to 1.
			var weights = effectContext.Location == EffectLocation.Threat_Action
				? this.ProximityToPivotalThreatsWeighter.GetWeights(effectContext.State, units.Select(l => l.BoardPosition).ToArray()).ToList()
				: null;

			for (int index = 0; index < units.Length; index++)
			{
				var unit = units[index];
				if (unit.IsOwnedByPlayer == this.IsUnitOwnedByPlayer)
				{
					bool isPivotalEventImmobility = false;
					// In pivotal events only act-goal units qualify, or any unit when the goal is
					// RaiseArmyActGoal; non-goal units admitted that way set
					// isPivotalEventImmobility, which raises the lower amount bound to full
					// strength. Outside pivotal events act-goal units are skipped.
					if (effectContext.Location.IsPivotalEvent())
					{
						// Act goal undefeated units are more vulnerable to playing undefeat goals in pivotal events,
						// and are less able to play immobilize effects in pivotal events.
						if (IsActGoalUnit(unit) || effectContext.State.Act.GoalCondition is RaiseArmyActGoal)
						{
							isPivotalEventImmobility = !IsActGoalUnit(unit);
						}
						else
						{
							continue;
						}
					}
					else if (IsActGoalUnit(unit))
					{
						continue;
					}

					// Threat CAN'T play the same unit twice
					if (unit.IsOwnedByPlayer || !units.Any(o => o != unit && o.Name == unit.Name))
					{
						var unitStrength = UnitService.CalculateEffectiveStrength(unit);
						// With a defeat-unit goal on this unit, strength 4 becomes 3, so the
						// bounds passed to GetEffects stay below the unit's full strength.
						if (!unit.IsOwnedByPlayer && effectContext.State.Act?.GoalCondition is IDefeatUnitActGoal ug && ug.UnitCardID == unit.ID)
						{
							// Decrease the maximum strength reduction for Defeatable Unit Goal units, so it is more valuable, but also feasible.
							unitStrength--;
						}

						// Threat can't do the same effect twice
						if (!effectContext.PeerEffects.Any(e => e is DamageSpecificUnitEffect unitEffect 
							&& unitEffect.SpecificCardID == unit.ID))
						{
							var effects = EffectFactoryHelper.GetEffects(
								a => this.GetValue(a, multiplier),
								minValue,
								maxValue,
								a => new DamageSpecificUnitEffect(this.GetValue(a, multiplier), a, unit.ID, unit.BoardPosition),
								isPivotalEventImmobility ? unitStrength : 1,
								unitStrength);

							// Weight 1 is the fallback when no proximity weights exist.
							var weight = weights?[index] ?? 1;

							foreach (var effect in effects)
							{
								list.Add(new Weighted<IEffect>(effect, weight));
							}
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Outside Threat_Action, or with no peer effects, this returns Arena units of both sides;
		/// with peers but no ISpecificCardEffect among them, the player's Arena units; otherwise
		/// player-owned units among the cards near those peers' specific cards, or an empty array
		/// if none are near.
		/// </summary>
		private ImmutableArray<Card> GetUnits(EffectSynthesisContext context)
		{
			if (context.Location != EffectLocation.Threat_Action || context.PeerEffects.Count == 0)
			{
				return this.ZoneService.GetCards(context.State, CardType.Unit, CardZone.Arena, CardOwnershipQuery.Both);
			}

			var specificCardEffects = context.PeerEffects.OfType<ISpecificCardEffect>().ToArray();
			if (specificCardEffects.Length == 0)
			{
				return this.ZoneService.GetCards(context.State, CardType.Unit, CardZone.Arena, CardOwnershipQuery.Player);
			}

			var nearbyCards = this.SpecificCardEffectProximityService.GetNearbyCards(context.State, specificCardEffects);

			List<Card> cards = null;
			for (var l = 0; l < nearbyCards.Length; l++)
			{
				var card = nearbyCards[l];
				if (card.CardType == CardType.Unit && card.IsOwnedByPlayer)
				{
					// The list is only allocated once a match exists, so the no-match case returns
					// the shared empty array.
					cards ??= new List<Card>();
					cards.Add(card);
				}
			}
			if (cards == null)
			{
				return ImmutableArray<Card>.Empty;
			}
			return cards.ToImmutableArray();
		}

		/// <summary>
		/// Values the absolute scaled amount and then restores the sign: amount 2 at multiplier
		/// -0.75 gives -CalculateValue(1.5), and a zero multiplier yields 0.
		/// </summary>
		private double GetValue(int amount, double multiplier)
		{
			return this.UnitService.CalculateValue((double)amount * Math.Abs(multiplier)) * Math.Sign(multiplier);
		}

		/// <summary>
		/// An act-goal unit is one carrying either of the two immobility effects checked below.
		/// </summary>
		private static bool IsActGoalUnit(Card unit)
		{
			var attributes = unit.Effects;
			for (var i = 0; i < attributes.Length; i++)
			{
				if (attributes[i] is UnitImmobileUntilAttackedEffect || attributes[i] is UnitInitiallyImmobileEffect)
				{
					return true;
				}
			}
			return false;
		}
	}
}
