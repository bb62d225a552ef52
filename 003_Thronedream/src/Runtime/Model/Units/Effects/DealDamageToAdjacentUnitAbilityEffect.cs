/*
 * Defines a free ability that exerts its card and deals Amount damage to one enemy unit. The
 * player picks that unit from the card's own board position or from positions next to the location
 * there. CanTrigger and OnTrigger both use IdentifyTargets, so the ability is offered only when a
 * target exists, and the prompt gets the same list. The targetting service later calls back into
 * OnTargetSelected, which writes history text and then applies the damage through the unit
 * service. GetTargetInstruction builds the prompt text for each candidate.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Targetting;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Model.Abilities;

namespace Telmetra.Thronedream.Model.Units.Effects;

public class DealDamageToAdjacentUnitAbilityEffect
    : AbilityEffectBase,
      IOnTargetInteracted,
      IAggressivelyThemedEffect
{
    /// <summary>
    /// Static and shared by every instance, and returned as-is by GetPlayerExplanation.
    /// </summary>
    private static readonly List<string> _PlayerExplanations =
    [
        "<title>Ranged Damage</title> - Ranged damage can be dealt to enemy units that are in the same or adjacent locations.",
    ];

    public int Amount { get; }

    public DealDamageToAdjacentUnitAbilityEffect(
        double value,
        string? historyText,
        int amount
    )
        : base(value, historyText)
    {
        Amount = amount;
    }

    [JsonIgnore]
    public override bool ExertsCard => true;

    [JsonIgnore]
    public override ResourceAmount Cost => ResourceAmount.Free;

    public override string GetDescription(EffectContext context) =>
        $"Deal {Amount} ranged damage";

    public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context) =>
        _PlayerExplanations;

    public override IEffectCore ToEffectCore(EffectContext context)
    {
        // The core is built with no arguments, so Amount is not passed to it.
        return new Core.Effects.DealDamageToAdjacentUnitAbilityEffectCore();
    }

    public override bool CanTrigger(
        GameState state,
        Card card,
        IServiceProvider serviceProvider
    )
    {
        // Runs the same target scan as OnTrigger, so the ability cannot be used while no enemy
        // unit is in range.
        return IdentifyTargets(state, card, serviceProvider).Length > 0;
    }

    public override GameState OnTrigger(
        GameState state,
        Card card,
        IServiceProvider serviceProvider
    )
    {
        ImmutableArray<int> targets = IdentifyTargets(state, card, serviceProvider);
        // Repeats the CanTrigger check; with no targets the state comes back unchanged and no
        // prompt opens.
        if (targets.Length > 0)
        {
            state = serviceProvider
                .GetRequiredService<ITargettingService>()
                .PlayerToSelectTargetCard(state, card, targets, this, "Select target enemy unit");
        }
        return state;
    }

    public override IEffectThatNeedsAdditionalEnrichment WithAdditionalEnrichment(
        string artifactContent
    )
    {
        // Keeps Value and Amount and replaces only the history text with the enrichment content.
        return new DealDamageToAdjacentUnitAbilityEffect(Value, artifactContent, Amount);
    }

    // IOnTargetInteracted
    public GameState OnTargetSelected(
        GameState state,
        Card card,
        int targetID,
        IServiceProvider serviceProvider
    )
    {
        ICardService cardService = serviceProvider.GetRequiredService<ICardService>();
        IUnitService unitService = serviceProvider.GetRequiredService<IUnitService>();

        Card targetCard = cardService.GetCard(state, targetID);
        // History is recorded before the damage is applied, with {enemyUnitName} replaced by the
        // target's name.
        state = AddHistoryText(
            state,
            null,
            serviceProvider,
            null,
            ("{enemyUnitName}", targetCard.Name)
        );
        // Only the new state is kept from DamageUnit's result tuple, and the ability's own card is
        // passed along with the target.
        state = unitService.DamageUnit(state, targetCard, Amount, card).Item1;
        return state;
    }

    public string GetTargetInstruction(
        GameState state,
        Card card,
        int targetID,
        IServiceProvider serviceProvider
    )
    {
        ICardService cardService = serviceProvider.GetRequiredService<ICardService>();
        IUnitService unitService = serviceProvider.GetRequiredService<IUnitService>();
        Card targetCard = cardService.GetCard(state, targetID);
        // The number shown is capped by the target's effective strength: Amount 3 against
        // effective strength 2 reads "Deal 2 damage to ...".
        return $"Deal {Math.Min(unitService.CalculateEffectiveStrength(targetCard), Amount)} damage to {targetCard.Name}";
    }

    /// <summary>
    /// A unit qualifies when the player does not own it and its Damage is still below its Strength,
    /// so units already at that limit are skipped.
    /// </summary>
    private static ImmutableArray<int> IdentifyTargets(
        GameState state,
        Card card,
        IServiceProvider serviceProvider
    )
    {
        IBoardService boardService = serviceProvider.GetRequiredService<IBoardService>();
        List<int> results = [];

        ImmutableArray<Card> residentCards = boardService.GetResidentCards(
            state,
            card.BoardPosition
        );
        foreach (Card residentCard in residentCards)
        {
            if (
                residentCard.CardType == CardType.Unit
                && !residentCard.IsOwnedByPlayer
                && residentCard.Damage < residentCard.Strength
            )
            {
                results.Add(residentCard.ID);
            }
        }

        // Adjacent positions come from the location card at the ability card's position; with no
        // location card, only units at the same position are considered.
        Card? locationCard = boardService.GetLocationCard(state, card.BoardPosition);
        if (locationCard != null)
        {
            IEnumerable<BoardPos> adjacentPostions = boardService.GetAdjacentPositions(
                state,
                locationCard.BoardPosition
            );
            foreach (
                var item in adjacentPostions.SelectMany(p => boardService.GetResidentCards(state, p))
            )
            {
                if (
                    item.CardType == CardType.Unit
                    && !item.IsOwnedByPlayer
                    && item.Damage < item.Strength
                )
                {
                    results.Add(item.ID);
                }
            }
        }

        // IDs keep scan order: units at the same position come first, then adjacent ones.
        return results.ToImmutableArray();
    }
}
