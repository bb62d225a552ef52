/*
 * An exerting ability with a resource cost that heals one damaged friendly unit sharing the card's
 * board position. CanTrigger and OnTrigger both use IdentifyTargets, so the ability reports as
 * triggerable exactly when it would open a target prompt. OnTrigger passes this effect to the
 * targeting service, and OnTargetSelected then records history text and heals the chosen unit. As
 * a location-choosing effect, it also scores candidate locations by how close they lie to the
 * player's other locations. WithAdditionalEnrichment rebuilds the effect with new history text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Abilities;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Targetting;
using Telmetra.Thronedream.Model.Zones.Board;

namespace Telmetra.Thronedream.Model.Units.Effects;

/// <summary>
/// Represents an effect that lets the player heal a target resident unit.
/// </summary>
public class HealResidentUnitDamageAbilityEffect
	: AbilityEffectBase,
	  IOnTargetInteracted,
	  ILocalConditionLocationChoosingEffect
{
	/// <summary>
	/// GetPlayerExplanation returns this shared list for Location and LocalCondition cards and the
	/// other list for any other card type.
	/// </summary>
	private static readonly List<string> _PlayerExplanations_ThisLocation =
	[
		"<title>Heal Target X</title> - Target friendly unit in this location heals X damage",
	];

	private static readonly List<string> _PlayerExplanations_SameLocation =
	[
		"<title>Heal Target X</title> - Target friendly unit in the same location heals X damage",
	];

	/// <summary>
	/// The amount to heal.
	/// </summary>
	public int Amount { get; }

	/// <summary>
	/// Whether to use additional language.
	/// </summary>
	public bool UseAdditionalLanguage { get; }

	#region AbilityEffectBase Members

	/// <inheritdoc />
	public override ResourceAmount Cost { get; }

	/// <inheritdoc />
	[JsonIgnore]
	public override bool ExertsCard => true;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="value"></param>
	/// <param name="historyText"></param>
	/// <param name="amount"></param>
	/// <param name="cost"></param>
	/// <param name="useAdditionalLanguage"></param>
	public HealResidentUnitDamageAbilityEffect(
		double value,
		string historyText,
		int amount,
		ResourceAmount cost,
		bool useAdditionalLanguage)
		: base(value, historyText)
	{
		Amount = amount;
		Cost = cost;
		UseAdditionalLanguage = useAdditionalLanguage;
	}

	/// <inheritdoc />
	public override string GetDescription(EffectContext context)
	{
		// The flag only adds a plus sign, so Amount 3 reads "Heal Target +3" instead of "Heal
		// Target 3".
		return UseAdditionalLanguage ? $"Heal Target +{Amount}" : $"Heal Target {Amount}";
	}

	/// <inheritdoc />
	public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
	{
		return context.Card.CardType switch
		{
			CardType.Location => _PlayerExplanations_ThisLocation,
			CardType.LocalCondition => _PlayerExplanations_ThisLocation,
			_ => _PlayerExplanations_SameLocation,
		};
	}

	/// <inheritdoc />
	public override IEffectCore ToEffectCore(EffectContext context)
	{
		// Only Amount and Cost carry into the core; the history text and the language flag do not.
		return new Core.Effects.HealResidentUnitDamageAbilityEffectCore(Amount, Cost);
	}

	#endregion

	#region AbilityEffectBase Members

	/// <inheritdoc />
	public override bool CanTrigger(GameState state, Card card, IServiceProvider serviceProvider)
	{
		// The target scan runs on every check, so the ability is unavailable whenever no damaged
		// friendly unit shares the card's position.
		return IdentifyTargets(state, card, serviceProvider).Length > 0;
	}

	/// <inheritdoc />
	public override GameState OnTrigger(GameState state, Card card, IServiceProvider serviceProvider)
	{
		ImmutableArray<int> targets = IdentifyTargets(state, card, serviceProvider);
		// This is the same scan as CanTrigger; with no targets, no prompt opens and the state is
		// returned unchanged.
		if (targets.Length > 0)
		{
			return serviceProvider.GetRequiredService<ITargettingService>().PlayerToSelectTargetCard(
				state,
				card,
				targets,
				this,
				"Select target friendly unit");
		}

		return state;
	}

	/// <inheritdoc />
	public override IEffectThatNeedsAdditionalEnrichment WithAdditionalEnrichment(string artifactContent)
	{
		// Value, Amount, Cost and the language flag are kept, and only the history text is
		// replaced by artifactContent.
		return new HealResidentUnitDamageAbilityEffect(
			Value,
			artifactContent,
			Amount,
			Cost,
			UseAdditionalLanguage);
	}

	#endregion

	#region IOnTargetInteracted Members

	/// <inheritdoc />
	public GameState OnTargetSelected(
		GameState state,
		Card card,
		int targetID,
		IServiceProvider serviceProvider)
	{
		ICardService cardService = serviceProvider.GetRequiredService<ICardService>();
		IUnitService unitService = serviceProvider.GetRequiredService<IUnitService>();
		Card selectedCard = cardService.GetCard(state, targetID);
		// History text is added before the heal, with the {friendlyUnitName} placeholder filled
		// from the selected unit's name.
		state = AddHistoryText(state, null, serviceProvider, null, ("{friendlyUnitName}", selectedCard.Name));
		state = unitService.HealUnit(state, selectedCard, Amount).Item1;
		return state;
	}

	/// <inheritdoc />
	public string GetTargetInstruction(
		GameState state,
		Card card,
		int targetID,
		IServiceProvider serviceProvider)
	{
		Card selectedCard = serviceProvider.GetRequiredService<ICardService>().GetCard(state, targetID);
		// The shown heal is capped by current damage, so a unit with 2 damage and Amount 5 reads
		// "Heal 2 damage".
		return $"Heal {Math.Min(selectedCard.Damage, Amount)} damage from {selectedCard.Name}";
	}

	#endregion

	#region ILocalConditionLocationChoosingEffect Members

	/// <inheritdoc />
	public double GetLocationWeight(GameState state, Card location, IServiceProvider serviceProvider)
	{
		// Favour locations that are close to other friendly locations.

		double score = 0;
		// Every other player-owned location in the Stack zone adds to the score. The location
		// being weighed is excluded, and a result of zero means no such neighbours exist.
		foreach (Card card in state.CardList)
		{
			if (card.Zone != CardZone.Stack ||
			    !card.IsOwnedByPlayer ||
			    card.CardType != CardType.Location ||
			    card == location)
			{
				continue;
			}

			// This is the Manhattan distance in rows plus columns between the two board positions.
			int distance = Math.Abs(card.BoardPosition.Row - location.BoardPosition.Row) +
			               Math.Abs(card.BoardPosition.Column - location.BoardPosition.Column);
			// Distance is floored at 1, so a location at the same position counts as 1 instead of
			// dividing by zero. Neighbours at distances 1 and 2 add 1 + 0.5 = 1.5.
			score += 1.0 / Math.Max(1.0, distance);
		}

		// Squaring widens the gap between well-connected and isolated locations, so a score of 1.5
		// becomes 2.25 and a score of 0.5 becomes 0.25.
		return score * score;
	}
	#endregion

	private static ImmutableArray<int> IdentifyTargets(
		GameState state,
		Card card,
		IServiceProvider serviceProvider)
	{
		IBoardService boardService = serviceProvider.GetRequiredService<IBoardService>();
		List<int> targets = [];
		// Targets come from the ability card's own board position, and the result holds IDs of
		// units that are player-owned and have damage above 0.
		ImmutableArray<Card> residentCards = boardService.GetResidentCards(state, card.BoardPosition);
		foreach (Card residentCard in residentCards)
		{
			if (residentCard.CardType != CardType.Unit || !residentCard.IsOwnedByPlayer ||
			    residentCard.Damage <= 0)
			{
				continue;
			}

			targets.Add(residentCard.ID);
		}

		return targets.ToImmutableArray();
	}
}
