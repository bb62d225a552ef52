/*
 * Stores the outcome of a combat as an immutable snapshot, together with the card effects shown
 * with it. CombatCardEffect is built in one of two ways: from JSON through its attributed
 * constructor, or from live game state, where it asks the effect for its texts through an
 * EffectContext. CombatData changes only through its With* methods. Each one copies every property
 * through the protected copy constructor and overwrites one of them, so callers chain them to
 * build a new value while earlier instances stay unchanged.
 */
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;


namespace Telmetra.Thronedream.Model.Units
{
	public class CombatCardEffect
	{
		public readonly int CardID;
		public readonly string EffectDescription;
		public readonly string? EffectPlayerExplanation;
		public readonly bool IsPlayerAdvantagingEffect;

		/// <summary>
		/// Newtonsoft.Json picks this constructor when deserializing and matches parameters to JSON
		/// properties by name, so the stored texts are used as they are and no effect is consulted.
		/// </summary>
		[JsonConstructor]
		public CombatCardEffect(int cardID, string effectDescription, string? effectPlayerExplanation, bool isPlayerAdvantagingEffect)
		{
			CardID = cardID;
			EffectDescription = effectDescription;
			EffectPlayerExplanation = effectPlayerExplanation;
			IsPlayerAdvantagingEffect = isPlayerAdvantagingEffect;
		}

		/// <summary>
		/// The description and explanation are read once, here, from the effect and the given
		/// state, so later changes to the state do not alter this entry.
		/// </summary>
		public CombatCardEffect(GameState state, Card card, IEffect effect, bool isPlayerAdvantagingEffect, IServiceProvider serviceProvider)
		{
			CardID = card.ID;
			var effectContext = new EffectContext(state, card, serviceProvider);
			EffectDescription = effect.GetDescription(effectContext);
			var listStrNull = effect.GetPlayerExplanation(effectContext);
			// EffectPlayerExplanation stays null when the effect returns no list or only null or
			// empty strings; otherwise the remaining entries are joined with a centered line of
			// underscores between them, so ["A", "", "B"] gives "A", the separator, then "B",
			// while ["", null] leaves it null.
			if (listStrNull != null)
			{
				var listStr = listStrNull.Where(s => !string.IsNullOrEmpty(s)).ToList();
				if (listStr.Count > 0)
				{
					EffectPlayerExplanation = string.Join("\n<align=\"center\">________</align>\n\n", listStr);
				}
			}
			IsPlayerAdvantagingEffect = isPlayerAdvantagingEffect;
		}
	}

	public class CombatData
	{
		public BoardPos BoardPosition {
			get;
			private set;
		}

		public int DamageDealtByEnemy {
			get;
			private set;
		}

		public int DamageDealtByPlayer {
			get;
			private set;
		}

		public ImmutableList<DamageToCard> DamageDistribution {
			get;
			private set;
		}

		public int DamageDistributedToEnemy {
			get;
			private set;
		}

		public int DamageDistributedToPlayer {
			get;
			private set;
		}

		public bool CanConclude {
			get;
			private set;
		}

		public CombatResult Result {
			get;
			private set;
		}

		public ImmutableArray<CombatCardEffect> EffectsFromCards {
			get;
			private set;
		}

		public CombatData(BoardPos boardPosition, int damageDealtByEnemy, int damageDealtByPlayer, ImmutableList<DamageToCard> damageDistribution, int damageDistributedToEnemy, int damageDistributedToPlayer, bool canConclude, CombatResult result, ImmutableArray<CombatCardEffect> effectsFromCards)
		{
			BoardPosition = boardPosition;
			DamageDealtByEnemy = damageDealtByEnemy;
			DamageDealtByPlayer = damageDealtByPlayer;
			DamageDistribution = damageDistribution;
			DamageDistributedToEnemy = damageDistributedToEnemy;
			DamageDistributedToPlayer = damageDistributedToPlayer;
			CanConclude = canConclude;
			Result = result;
			EffectsFromCards = effectsFromCards;
		}

		/// <summary>
		/// Member-wise copy used by every With* method; the collection properties are shared by
		/// reference, and because both collection types are immutable the original keeps its
		/// contents.
		/// </summary>
		protected CombatData(CombatData other)
		{
			BoardPosition = other.BoardPosition;
			DamageDealtByEnemy = other.DamageDealtByEnemy;
			DamageDealtByPlayer = other.DamageDealtByPlayer;
			DamageDistribution = other.DamageDistribution;
			DamageDistributedToEnemy = other.DamageDistributedToEnemy;
			DamageDistributedToPlayer = other.DamageDistributedToPlayer;
			CanConclude = other.CanConclude;
			Result = other.Result;
			EffectsFromCards = other.EffectsFromCards;
		}

		public CombatData WithBoardPosition(BoardPos boardPosition)
		{
			// The object initializer runs after the copy constructor, so the result differs from
			// this instance only in BoardPosition; the private setter is reachable because this
			// code is inside the class, and the other With* methods follow the same pattern.
			return new CombatData(this) { BoardPosition = boardPosition };
		}

		public CombatData WithDamageDealtByEnemy(int damageDealtByEnemy)
		{
			return new CombatData(this) { DamageDealtByEnemy = damageDealtByEnemy };
		}

		public CombatData WithDamageDealtByPlayer(int damageDealtByPlayer)
		{
			return new CombatData(this) { DamageDealtByPlayer = damageDealtByPlayer };
		}

		public CombatData WithDamageDistribution(ImmutableList<DamageToCard> damageDistribution)
		{
			return new CombatData(this) { DamageDistribution = damageDistribution };
		}

		public CombatData WithDamageDistributedToEnemy(int damageDistributedToEnemy)
		{
			return new CombatData(this) { DamageDistributedToEnemy = damageDistributedToEnemy };
		}

		public CombatData WithDamageDistributedToPlayer(int damageDistributedToPlayer)
		{
			return new CombatData(this) { DamageDistributedToPlayer = damageDistributedToPlayer };
		}

		public CombatData WithCanConclude(bool canConclude)
		{
			return new CombatData(this) { CanConclude = canConclude };
		}

		public CombatData WithResult(CombatResult result)
		{
			return new CombatData(this) { Result = result };
		}

		public CombatData WithEffectsFromCards(ImmutableArray<CombatCardEffect> effectsFromCards)
		{
			return new CombatData(this) { EffectsFromCards = effectsFromCards };
		}
	}
}
