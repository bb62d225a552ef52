/*
 * A play effect that deals Amount damage to every board unit the player owns. It also reports that
 * same set of units to callers that predict which cards a play will affect.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Zones;

namespace Telmetra.Thronedream.Model.Units.Effects;

class DealDamageToAllFriendlyUnitsEffect : EffectBase, IOnPlayEffect, IPredictAffectedCardsOnPlay
{
    public int Amount { get; }

    public DealDamageToAllFriendlyUnitsEffect(double value, int amount)
        : base(value)
    {
        Amount = amount;
    }

    public override string GetDescription(EffectContext context) =>
        $"{Amount} damage to all friendly units";

    public override IEffectCore ToEffectCore(EffectContext context) =>
        new DealDamageToAllFriendlyUnitsEffectCore(Amount);

    public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider)
    {
        IZoneService zoneService = serviceProvider.GetRequiredService<IZoneService>();
        IUnitService unitService = serviceProvider.GetRequiredService<IUnitService>();
        ImmutableArray<Card> cards = zoneService.GetCards(
            state,
            CardType.Unit,
            CardZone.Board,
            CardOwnershipQuery.Player
        );
        // state is reassigned on each pass, so each DamageUnit call works on the state left by the
        // previous one.
        for (int i = 0; i < cards.Length; i++)
        {
            // Only the new state is kept from DamageUnit's result.
            state = unitService.DamageUnit(state, cards[i], Amount, card).Item1;
        }
        return state;
    }

    /// <summary>
    /// Uses the same zone query as OnPlay, so the prediction lists the units OnPlay would damage in
    /// the same state.
    /// </summary>
    ImmutableArray<Card> IPredictAffectedCardsOnPlay.PredictAffectedCardsOnPlay(
        GameState state,
        Card card,
        IServiceProvider serviceProvider
    )
    {
        IZoneService zoneService = serviceProvider.GetRequiredService<IZoneService>();
        // The list is created only once a unit is found; with none, the method returns an empty
        // array.
        List<Card>? cards = null;
        ImmutableArray<Card> sourceArray = zoneService.GetCards(
            state,
            CardType.Unit,
            CardZone.Board,
            CardOwnershipQuery.Player
        );
        for (int i = 0; i < sourceArray.Length; i++)
        {
            (cards ??= []).Add(sourceArray[i]);
        }
        return cards == null ? [] : cards.ToImmutableArray();
    }
}
