/*
 * A play effect that deals Amount damage to every board unit the threat owns, one unit at a time.
 * The state from each damage call is passed into the next, and only the new state from each call's
 * result is kept.
 */
using System;
using System.Collections.Immutable;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Zones;

namespace Telmetra.Thronedream.Model.Units.Effects;

/// <summary>
/// Because it implements IMutuallyExclusiveEffectOnActionCards, its factory refuses to add it next
/// to itself or any other effect with that interface.
/// </summary>
class DealDamageToAllThreatUnitsEffect
    : EffectBase,
        IOnPlayEffect,
        IMutuallyExclusiveEffectOnActionCards
{
    public int Amount { get; }

    public DealDamageToAllThreatUnitsEffect(double value, int amount)
        : base(value)
    {
        Amount = amount;
    }

    public override string GetDescription(EffectContext context) =>
        $"{Amount} damage to all enemy units";

    public override IEffectCore ToEffectCore(EffectContext context) =>
        new DealDamageToAllThreatUnitsEffectCore(Amount);

    public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider)
    {
        IZoneService zoneService = serviceProvider.GetRequiredService<IZoneService>();
        IUnitService unitService = serviceProvider.GetRequiredService<IUnitService>();
        // Queries threat-owned units, which matches the "all enemy units" description.
        ImmutableArray<Card> cards = zoneService.GetCards(
            state,
            CardType.Unit,
            CardZone.Board,
            CardOwnershipQuery.Threat
        );
        for (int i = 0; i < cards.Length; i++)
        {
            state = unitService.DamageUnit(state, cards[i], Amount, card).Item1;
        }
        return state;
    }
}
