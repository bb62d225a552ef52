/*
 * A play effect that lets the player pick any unit on the board and deals Amount damage to it.
 * OnPlay gathers candidate IDs and opens a prompt through the targetting service, with this effect
 * as the callback. OnTargetSelected then applies the damage, and GetTargetInstruction labels each
 * candidate.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Targetting;

namespace Telmetra.Thronedream.Model.Units.Effects;

class DealDamageToUnitEffect : EffectBase, IOnPlayEffect, IOnTargetInteracted
{
    public int Amount { get; }

    public DealDamageToUnitEffect(double value, int amount)
        : base(value)
    {
        Amount = amount;
    }

    public override string GetDescription(EffectContext context) =>
        $"Deal {Amount} damage to target unit";

    public override IEffectCore ToEffectCore(EffectContext context) =>
        new DealDamageToUnitEffectCore(Amount);

    public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider)
    {
        List<int> targetIDs = [];
        for (int i = 0; i < state.CardList.Count; i++)
        {
            Card cardInState = state.CardList[i];
            // Any unit in the board zone qualifies, whatever its owner or damage, in the order of
            // the state's card list.
            if (cardInState.CardType == CardType.Unit && cardInState.Zone == CardZone.Board)
            {
                targetIDs.Add(cardInState.ID);
            }
        }
        // With no units on the board, the state is returned unchanged and no prompt opens.
        if (targetIDs.Count > 0)
        {
            state = serviceProvider
                .GetRequiredService<ITargettingService>()
                .PlayerToSelectTargetCard(
                    state,
                    card,
                    [.. targetIDs],
                    this,
                    "Select target unit"
                );
        }
        return state;
    }

    public GameState OnTargetSelected(
        GameState state,
        Card card,
        int targetID,
        IServiceProvider serviceProvider
    )
    {
        ICardService cardService = serviceProvider.GetRequiredService<ICardService>();
        Card selectedCard = cardService.GetCard(state, targetID);
        // Only the new state is kept from DamageUnit's result, and the playing card is passed
        // along with the target.
        state = serviceProvider.GetRequiredService<IUnitService>().DamageUnit(state, selectedCard, Amount, card).Item1;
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
        // The number shown is capped at the target's effective strength; for example, Amount 5
        // against effective strength 1 reads as 1 damage.
        return $"Deal {Math.Min(unitService.CalculateEffectiveStrength(targetCard), Amount)} damage to {targetCard.Name}";
    }
}
