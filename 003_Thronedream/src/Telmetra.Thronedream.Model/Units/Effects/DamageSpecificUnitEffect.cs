/*
 * A card effect that deals a fixed amount of damage to one card, identified by ID and looked up
 * again in each GameState it is given. Playing it (OnPlay) and choosing it (OnChosen) both run
 * OnTrigger, which damages the card only while it is in the Board zone. The same lookup lets it
 * offer themed event concepts, based on ownership and on whether the damage would match the unit's
 * effective strength. It also reports that card as related unless the card is in the Pile.
 */
using System;
using System.Collections.Generic;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Text;
using System.Collections.Immutable;
using Telmetra.Thronedream.Core;
using Microsoft.Extensions.DependencyInjection;

namespace Telmetra.Thronedream.Model.Units.Effects
{
	internal class DamageSpecificUnitEffect : EffectBase, IEventEffect, Threat.ISpecificCardThreatEffect, IOnPlayEffect, IMandatoryTargetOnPlayEffect, ISpecificCardEffect, IRelatedCardsEffect
	{
		public int Amount { get; }
		/// <summary>
		/// Stored as an ID rather than a Card, so each method sees the card as the current state
		/// holds it.
		/// </summary>
		public int SpecificCardID { get; }
		public BoardPos BoardPosition { get; }

		public DamageSpecificUnitEffect(double value, int amount, int specificCardID, BoardPos boardPosition)
			: base(value)
		{
			this.Amount = amount;
			this.SpecificCardID = specificCardID;
			this.BoardPosition = boardPosition;
		}

		public override string GetDescription(EffectContext context)
		{
			return $"Deal {this.Amount} damage to {TextEmbed.Card(SpecificCardID)}";
		}

		public override IEffectCore ToEffectCore(EffectContext context)
		{
			return new DamageSpecificUnitEffectCore(SpecificCardID, this.Amount);
		}

		#region IOnPlayEffect + IMandatoryTargetOnPlayEffect

		public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider)
		{
			return OnTrigger(state, card, serviceProvider);
		}

		/// <summary>
		/// No source card exists when the effect is chosen, so null is passed on as the damage
		/// source.
		/// </summary>
		public GameState OnChosen(GameState state, IServiceProvider serviceProvider)
		{
			return OnTrigger(state, null, serviceProvider);
		}

		/// <summary>
		/// Shared body of OnPlay and OnChosen; card is only forwarded to DamageUnit as the source,
		/// and only Item1 of its result (the new state) is kept.
		/// </summary>
		private GameState OnTrigger(GameState state, Card card, IServiceProvider serviceProvider)
		{
			var cardService = serviceProvider.GetRequiredService<ICardService>();
			var specificCard = cardService.GetCard(state, this.SpecificCardID);

			var unitService = serviceProvider.GetRequiredService<IUnitService>();
			// A card outside the Board zone takes no damage and the state comes back unchanged.
			if (specificCard.Zone == CardZone.Board)
				state = unitService.DamageUnit(state, specificCard, this.Amount, card).Item1;
			return state;
		}

		/// <summary>
		/// Answers from the card's zone alone: true only while the card is in the Arena.
		/// </summary>
		public bool HasTargets(GameState state, Card card, IServiceProvider serviceProvider)
		{
			var cardService = serviceProvider.GetRequiredService<ICardService>();
			var specificCard = cardService.GetCard(state, this.SpecificCardID);
			return specificCard.Zone == CardZone.Arena;
		}

		#endregion

		/// <summary>
		/// Picks two concepts from ownership and lethality, where equal counts as lethal: with
		/// effective strength 3, Amount 3 on a player unit gives "The Fall"/"A Sacrifice" and
		/// Amount 2 gives "A Wound"/"Setback"; a non-player unit gets "Desertion"/"Surrender" or
		/// "Strike"/"Ambush" in the same way.
		/// </summary>
		public IReadOnlyList<EventEffectConcept> GetPossibleConcepts(GameState state, IServiceProvider serviceProvider)
		{
			var cardService = serviceProvider.GetRequiredService<ICardService>();
			var unitService = serviceProvider.GetRequiredService<IUnitService>();
			var specificCard = cardService.GetCard(state, this.SpecificCardID);
			if (specificCard.IsOwnedByPlayer)
			{
				var unitStrength = unitService.CalculateEffectiveStrength(specificCard);
				if (unitStrength <= this.Amount)
				{
					return new List<EventEffectConcept>()
					{
						new EventEffectConcept("The Fall", "fall"),
						new EventEffectConcept("A Sacrifice", "sacrifice")
					};
				}
				else
				{
					return new List<EventEffectConcept>()
					{
						new EventEffectConcept("A Wound", "wound"),
						new EventEffectConcept("Setback", "setback")
					};
				}
			}
			else
			{
				var unitStrength = unitService.CalculateEffectiveStrength(specificCard);
				if (unitStrength <= this.Amount)
				{
					return new List<EventEffectConcept>()
					{
						new EventEffectConcept("Desertion", "desertion"),
						new EventEffectConcept("Surrender", "surrender")
					};
				}
				else
				{
					return new List<EventEffectConcept>()
					{
						new EventEffectConcept("Strike", "strike"),
						new EventEffectConcept("Ambush", "ambush")
					};
				}
			}
		}

		/// <summary>
		/// The state argument is ignored; validity rests on the given card's zone being Arena.
		/// </summary>
		public bool IsEffectStillValid(GameState state, Card specificCard)
		{
			return specificCard.Zone == CardZone.Arena;
		}

		/// <summary>
		/// Gives a one-element array holding the card unless it sits in the Pile, and an empty
		/// array otherwise.
		/// </summary>
		IReadOnlyList<Card> IRelatedCardsEffect.GetRelatedCards(GameState state, Card card, IServiceProvider serviceProvider)
		{
			var cardService = serviceProvider.GetRequiredService<ICardService>();
			var specificCard = cardService.GetCard(state, this.SpecificCardID);
			if (specificCard.Zone != CardZone.Pile)
			{
				return new[] { specificCard };
			}
			else
			{
				return ImmutableArray<Card>.Empty;
			}
		}

		/// <summary>
		/// Matches by ID, with the same Pile exclusion as GetRelatedCards, so both members agree on
		/// what is related.
		/// </summary>
		bool IRelatedCardsEffect.IsRelatedTo(GameState state, Card card, Card targetCard, IServiceProvider serviceProvider)
		{
			return targetCard.ID == SpecificCardID 
				&& targetCard.Zone != CardZone.Pile;
		}
	}
}
