/*
 * An on-play effect that advances the countdown of one specific card and its identical copies. On
 * play, the card is looked up by ID; if it is out of play, the state is returned unchanged.
 * Otherwise, every card with the same name, type, owner and zone has its first InNTurnsEffect
 * ticked once, and the state is threaded through each tick. The core is silent. Related cards
 * report only the specific card itself, and only while it is in play.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Zones;

namespace Telmetra.Thronedream.Model.Cards.Effects;

internal class ReduceInNTurnsEffect : EffectBase, ISpecificCardEffect, IOnPlayEffect, IRelatedCardsEffect
{
    public int SpecificCardID { get; private set; }

    public ReduceInNTurnsEffect(double value, int specificCardID) : base(value)
    {
        this.SpecificCardID = specificCardID;
    }

    public override string GetDescription(EffectContext context)
    {
        var cardService = context.ServiceProvider.GetRequiredService<ICardService>();
        var card = cardService.GetCard(context.State, this.SpecificCardID);
        return $"-1<turns> of {card.Name}";
    }

    public override IEffectCore ToEffectCore(EffectContext context)
    {
        return new SilentEffectCore();
    }

    public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider)
    {
        var cardService = serviceProvider.GetRequiredService<ICardService>();
        var dependencyCard = cardService.GetCard(state, this.SpecificCardID);
        if (dependencyCard.Zone == CardZone.OutOfPlay) return state;

        // The matches are collected from the state before any tick and copied with ToArray,
        // because the loop reassigns state. The specific card matches itself, so it is ticked too.
        var list = state.CardList.Where(c => c.Name == dependencyCard.Name && c.CardType == dependencyCard.CardType && c.IsOwnedByPlayer == dependencyCard.IsOwnedByPlayer && c.Zone == dependencyCard.Zone).ToArray();
        foreach (var item in list)
        {
            dependencyCard = item;
            // Only the first InNTurnsEffect on each card is ticked; cards without one are skipped.
            var inNTurnsEffet = dependencyCard.Effects.OfType<InNTurnsEffect>().FirstOrDefault();
            if (inNTurnsEffet != null)
            {
                (state, _) = inNTurnsEffet.Tick(state, dependencyCard, serviceProvider);
            }
        }
        return state;
    }

    IReadOnlyList<Card> IRelatedCardsEffect.GetRelatedCards(GameState state, Card card, IServiceProvider serviceProvider)
    {
        var cardService = serviceProvider.GetRequiredService<ICardService>();
        var dependencyCard = cardService.GetCard(state, this.SpecificCardID);
        if (dependencyCard.Zone != CardZone.OutOfPlay)
        {
            return new Card[]
                {
                    dependencyCard
                };
        }
        return ImmutableArray<Card>.Empty;
    }

    bool IRelatedCardsEffect.IsRelatedTo(GameState state, Card card, Card targetCard, IServiceProvider serviceProvider)
    {
        // Matching is by ID, so the copies ticked in OnPlay are not reported as related.
        return targetCard.ID == this.SpecificCardID && targetCard.Zone != CardZone.OutOfPlay;
    }
}
