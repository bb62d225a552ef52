/*
 * Runs end-of-turn processing over every card in play for both sides. The Early effects run first;
 * then cards are unexerted, damaged units get extra healing and movement is reset; then the
 * Standard and Late effects run, and finally the mid-game flag is recomputed. Each step works on
 * the state returned by the one before, so later phases see earlier changes. OnEndOfTurnEffectBase
 * puts effects in the Standard phase unless a subclass overrides Order.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation;
using Telmetra.Thronedream.Model.Characters;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Units.Effects;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;

namespace Telmetra.Thronedream.Model.EndTurn
{
	interface IEndTurnService
	{
		GameState EndTurn(GameState state);
	}

	class EndTurnService : IEndTurnService
	{
		private readonly IServiceProvider ServiceProvider;
		private readonly ICardService CardService;
		private readonly IEffectService EffectService;
		private readonly IZoneService ZoneService;
		private readonly IBoardService BoardService;
		private readonly IUnitService UnitService;
		private readonly IProgressionService ProgressionService;

		public EndTurnService(IServiceProvider serviceProvider, ICardService cardService, IEffectService effectService, IZoneService zoneService, IBoardService boardService, IUnitService unitService, IProgressionService progressionService)
		{
			ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
			CardService = cardService ?? throw new ArgumentNullException(nameof(cardService));
			EffectService = effectService ?? throw new ArgumentNullException(nameof(effectService));
			ZoneService = zoneService ?? throw new ArgumentNullException(nameof(zoneService));
			BoardService = boardService ?? throw new ArgumentNullException(nameof(boardService));
			UnitService = unitService ?? throw new ArgumentNullException(nameof(unitService));
			ProgressionService = progressionService ?? throw new ArgumentNullException(nameof(progressionService));
		}

		public GameState EndTurn(GameState state)
		{
			state = HandleEndOfTurnEffects(state, EndOfTurnOrder.Early);

			// Unexert cards in play
			var cards = ZoneService.GetCardsInPlay(state, CardOwnershipQuery.Both);
			(state, cards) = CardService.UnexertCards(state, cards);
			for (int i = 0; i < cards.Length; i++)
			{
				var card = cards[i];

				// Regain health from buildings and characters
				if (card.CardType == CardType.Unit && card.Damage > 0)
				{
					var unitLocation = BoardService.GetLocationCard(state, card.BoardPosition);
					// Sums the Amount of each heal effect that applies anywhere
					// (SpecificLocationID -1) or at the unit's current location. Effects of 2
					// (anywhere) and 3 (another location) give 2.
					var healAdditionalDamage = EffectService.GetEffects<UnitHealsAdditionalDamagePerTurnEffect>(state, card)
						.Sum(e => e.SpecificLocationID == -1 || e.SpecificLocationID == unitLocation.ID
							? e.Amount
							: 0);
					if (card.Damage > 0 && healAdditionalDamage > 0)
						(state, card) = UnitService.HealUnit(state, card, healAdditionalDamage);
				}

				// Reset armies' and characters' movement
				if (card.CardType == CardType.Unit || card.CardType == CardType.Character)
				{
					// MoveLeft is reset to full Move and saved before any character modifier is
					// applied, so the modifier always adjusts full movement.
					card = card.WithMoveLeft(card.Move);
					state = CardService.Update(state, card);

					if (card.CardType == CardType.Character)
					{
						var modifierEffect = EffectService.GetEffect<CharacterMovementModifierEffect>(state, card);
						if (modifierEffect != null)
						{
							// The modifier may be negative, and the result is clamped at 0: Move 2
							// with Amount -3 gives 0.
							card = card.WithMoveLeft(Math.Max(0, card.MoveLeft + modifierEffect.Amount));
							state = CardService.Update(state, card);
						}
					}
				}
			}

			state = HandleEndOfTurnEffects(state, EndOfTurnOrder.Standard);
			state = HandleEndOfTurnEffects(state, EndOfTurnOrder.Late);

			// Recompute whether we are in the mid-game
			state = ProgressionService.CalculateSetIsInMidGame(state);

			return state;
		}

		/// <summary>
		/// Runs only the effects whose Order matches the requested phase, re-reading the cards in
		/// play so that cards removed by earlier phases are skipped. Each effect receives and
		/// returns the card, so the next effect on the same card sees its changes. Once the card
		/// leaves play, its remaining effects are skipped.
		/// </summary>
		private GameState HandleEndOfTurnEffects(GameState state, EndOfTurnOrder order)
		{
			var cards = ZoneService.GetCardsInPlay(state, CardOwnershipQuery.Both);
			for (int i = 0; i < cards.Length; i++)
			{
				var card = cards[i];
				var effects = EffectService.GetEffects<IOnEndOfTurnEffect>(state, card);

				for (int j = 0; j < effects.Length; j++)
				{
					var effect = effects[j];
					if (effect.Order == order)
					{
						(state, card) = effect.OnEndOfTurn(state, card, ServiceProvider);
						if (!ZoneService.IsInPlay(card))  // If the card was destroyed or otherwise removed from play, don't continue processing.
							break;
					}
				}
			}
			return state;
		}
	}

	public abstract class OnEndOfTurnEffectBase : EffectBase, IOnEndOfTurnEffect
	{
		public OnEndOfTurnEffectBase(double value) : base(value) { }

		[JsonIgnore] public virtual EndOfTurnOrder Order => EndOfTurnOrder.Standard;
		public abstract (GameState State, Card Card) OnEndOfTurn(GameState state, Card card, IServiceProvider serviceProvider);
	}
}
