/*
 * Adds Amount to the combat damage of every unit on one side, selected by IsPlayerOwned.
 * GetDamageModifier returns Amount for units whose ownership matches and 0 for the rest. Playing
 * or removing the effect runs OnPlayedOrRemoved, which increments the version of each in-play unit
 * on that side in every location and writes it back. The card passed in is swapped for its updated
 * copy when it is one of those units.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Zones;

namespace Telmetra.Thronedream.Model.Units.Effects;

internal class UnitsDealModifiedDamageEffect : EffectBase, IOnPlayEffect, IOnRemovedEffect, IPerUnitCombatDamageModifyingEffect
{
    public int Amount { get; }
    public bool IsPlayerOwned { get; }

    public UnitsDealModifiedDamageEffect(double value, int amount, bool isPlayerOwned) : base(value)
    {
        Amount = amount;
        IsPlayerOwned = isPlayerOwned;
    }

    public override string GetDescription(EffectContext context)
    {
        var effectsStr = IsPlayerOwned ? "Friendly" : "Threat";
        return $"{effectsStr} Combat Damage +{Amount}";
    }

    private static readonly List<string> _PlayerExplanations_Friendly = new()
    {
        $"<title>Friendly Combat Damage X</title> - All friendly units (in any location) deal +X combat damage",
    };

    private static readonly List<string> _PlayerExplanations_Threat = new()
    {
        $"<title>Threat Combat Damage X</title> - All threat units (in any location) deal +X combat damage",
    };

    public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context) => IsPlayerOwned ? _PlayerExplanations_Friendly : _PlayerExplanations_Threat;

    public override IEffectCore ToEffectCore(EffectContext context) => new UnitsDealModifiedDamageEffectCore(IsPlayerOwned);

    public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider)
    {
        (state, _) = OnPlayedOrRemoved(state, card, serviceProvider);
        return state;
    }

    /// <summary>
    /// Unlike OnPlay, this returns the possibly refreshed card to the caller as well as the state.
    /// </summary>
    public (GameState state, Card card) OnRemoved(GameState state, Card card, IServiceProvider serviceProvider) => OnPlayedOrRemoved(state, card, serviceProvider);

    private (GameState state, Card card) OnPlayedOrRemoved(GameState state, Card card, IServiceProvider serviceProvider)
    {
        // update existing units in play (in all locations)
        var zoneService = serviceProvider.GetRequiredService<IZoneService>();
        var cardService = serviceProvider.GetRequiredService<ICardService>();
        // Units of both ownerships are fetched, and the loop then filters to the affected side.
        var units = zoneService.GetCards(state, CardType.Unit, CardZone.In_Play, CardOwnershipQuery.Both);
        for (int i = 0; i < units.Length; ++i)
        {
            var unit = units[i];
            if (unit.IsOwnedByPlayer != IsPlayerOwned)
            {
                continue;
            }
            // Each matching unit gets a new version whenever the modifier is added or removed,
            // even though its stored fields are otherwise unchanged.
            unit = unit.IncrementVersion();
            state = cardService.Update(state, unit);
            // If the effect's own card is among the updated units, the returned card is its
            // incremented copy rather than the stale one that was passed in.
            if (unit.ID == card.ID)
            {
                card = unit;
            }
        }
        return (state, card);
    }

    bool IPerUnitCombatDamageModifyingEffect.EffectsPlayerSide(GameState state, Card card, IServiceProvider serviceProvider) => IsPlayerOwned;

    /// <summary>
    /// With Amount 2 on the friendly side, a player unit gets +2 and a threat unit gets 0.
    /// </summary>
    int IPerUnitCombatDamageModifyingEffect.GetDamageModifier(GameState state, Card card, Card unit, IServiceProvider serviceProvider) => unit.IsOwnedByPlayer == IsPlayerOwned ? Amount : 0;
}
