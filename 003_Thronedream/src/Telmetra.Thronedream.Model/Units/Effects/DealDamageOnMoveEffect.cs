/*
 * An effect that fires when its own card moves, spreading Amount damage over the enemy units at
 * the new board position. Damage is dealt one point at a time, round-robin, and no unit is given
 * more than its effective strength; all of it is then applied in a single DamageUnits call. It
 * also supplies text for characters and units and a core representation. Moves of other cards
 * leave the state unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Zones.Board;
using System.Collections.Immutable;
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Units.Effects
{
	internal class DealDamageOnMoveEffect : EffectBase, IOnCardMovedEffect, IAggressivelyThemedEffect
	{
		public readonly int Amount;

		public DealDamageOnMoveEffect(double value, int amount) : base(value)
		{
			this.Amount = amount;
		}

		#region Explanation

		public override string GetDescription(EffectContext context)
		{
			return $"Damage on Move {this.Amount}";
		}

		private static readonly List<string> _PlayerExplanations_Character = new()
		{
			"<title>Damage On Move</title> - When this character enters a location with enemy units, it deals X damage divided equally between those units"
		};

		private static readonly List<string> _PlayerExplanations_Unit = new()
		{
			"<title>Damage On Move</title> - When this unit enters a location with enemy units, it deals X damage divided equally between those units"
		};
		
		/// <summary>
		/// The two explanation lists differ only in naming the card a character or a unit.
		/// </summary>
		public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
		{
			if (context.Card.CardType == CardType.Character)
				return _PlayerExplanations_Character;
			else
				return _PlayerExplanations_Unit;
		}

		public override IEffectCore ToEffectCore(EffectContext context)
		{
			return new DealDamageOnMoveEffectCore(this.Amount);
		}

		#endregion

		#region IOnCardMovedEffect

		public (GameState, Card, IOnCardMovedEffect) OnCardMoved(GameState state, Card card, BoardPos prevPosition, IServiceProvider serviceProvider)
		{
			var boardService = serviceProvider.GetRequiredService<IBoardService>();
			var unitService = serviceProvider.GetRequiredService<IUnitService>();

			var enemyUnits = boardService.GetResidentCards(state, card.BoardPosition)
			   .Where(c => c.CardType == CardType.Unit && c.IsOwnedByPlayer != card.IsOwnedByPlayer)
			   .ToList();

			if (enemyUnits.Count > 0)
			{
				// Capping at the enemies' total effective strength ends the loop, since every full
				// pass assigns a point while any capacity is left. Example: Amount 5 against
				// strengths 1 and 3 caps at 4 and traces to damage [1, 3], because the first unit
				// is full after one point.
				var remainingDamage = Math.Min(this.Amount, enemyUnits.Sum(c => unitService.CalculateEffectiveStrength(c)));

				var damage = new List<int>();
				var index = 0;

				while (remainingDamage > 0)
				{
					if (index >= enemyUnits.Count)
					{
						index = 0;
					}

					// The damage list grows only during the first pass, so it can stay shorter
					// than enemyUnits: Amount 1 against three units gives [1].
					if (damage.Count <= index)
					{
						damage.Add(0);
					}

					var unit = enemyUnits[index];
					if (unitService.CalculateEffectiveStrength(unit) >= (damage[index] + 1))
					{
						damage[index]++;
						remainingDamage--;
					}
					index++;
				}

				// Trimming keeps enemyUnits and damage the same length and in matching order for
				// DamageUnits.
				if (damage.Count < enemyUnits.Count)
				{
					// remove cards that were allocated zero damage:
					enemyUnits.RemoveRange(damage.Count, enemyUnits.Count - damage.Count);
				}

				state = unitService.DamageUnits(state, enemyUnits, damage, card);
			}

			// The same effect instance is returned, since moving does not change it.
			return (state, card, this);
		}

		public (GameState, Card, Card, IOnCardMovedEffect) OnOtherCardMoved(GameState state, Card card, Card otherCard, BoardPos prevPosition, IServiceProvider serviceProvider)
		{
			return (state, card, otherCard, this);
		}

		#endregion
	}
}
