/*
 * Implements Berserker X: the unit holding the effect gains X combat damage for each opposing unit
 * at its own board position. GetDamageModifier counts those opponents on every call, so the bonus
 * follows the current board. The move hooks increment the card's version and write the card back
 * into the state in two cases. The first is when this card moves to a position that holds opposing
 * units. The second is when any opposing unit moves.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Zones.Board;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Units.Effects;

internal class UnitDealsBonusDamagePerOpponentEffect : EffectBase, IPerUnitCombatDamageModifyingEffect, IOnCardMovedEffect
{
    public readonly int Amount;

    bool IPerUnitCombatDamageModifyingEffect.AlwaysShown => true;

    public UnitDealsBonusDamagePerOpponentEffect(double value, int amount) : base(value)
    {
        Amount = amount;
    }

    public override string GetDescription(EffectContext context)
    {
        return $"Berserker {Amount}";
    }

    public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
    {
        return _PlayerExplanations;
    }

    /// <summary>
    /// One static list is shared by every instance and returned as it is by GetPlayerExplanation.
    /// </summary>
    private static readonly List<string> _PlayerExplanations = new()
    {
        $"<title>Berserker X</title> - This unit gets +X damage in combat for each unit that it is fighting"
    };

    public override IEffectCore ToEffectCore(EffectContext context)
    {
        return new UnitDealsBonusDamagePerOpponentEffectCore();
    }

    /// <summary>
    /// Always returns false, whoever owns the card, unlike UnitDealsModifiedDamageEffect, which
    /// follows the owner.
    /// </summary>
    bool IPerUnitCombatDamageModifyingEffect.EffectsPlayerSide(GameState state, Card card, IServiceProvider serviceProvider)
    {
        return false;
    }

    int IPerUnitCombatDamageModifyingEffect.GetDamageModifier(GameState state, Card card, Card unit, IServiceProvider serviceProvider)
    {
        // Only the effect's own card gets a bonus. For example, Amount 2 with three opposing units
        // at its position gives +6. Friendly units at that position, and the card itself, are not
        // counted.
        if (card.ID == unit.ID)
        {
            var opponentUnitCount = serviceProvider.GetRequiredService<IBoardService>().GetCardsAt(state, unit.BoardPosition).Where(c => c.CardType == CardType.Unit && c.IsOwnedByPlayer != card.IsOwnedByPlayer).Count();
            return Amount * opponentUnitCount;
        }
        return 0;
    }

    public (GameState state, Card card, IOnCardMovedEffect effect) OnCardMoved(GameState state, Card card, BoardPos prevPosition, IServiceProvider serviceProvider)
    {
        var boardSvc = serviceProvider.GetRequiredService<IBoardService>();
        var cardSvc = serviceProvider.GetRequiredService<ICardService>();
        // The card list at the new position may include this card, but the owner comparison
        // filters it out.
        var cards = boardSvc.GetCardsAt(state, card.BoardPosition);
        foreach (var otherCard in cards)
        {
            // The version is incremented once for each opposing unit found, not once in total. Two
            // opponents cause two increments and two Update calls, and a position with no
            // opponents causes none.
            if (otherCard.CardType == CardType.Unit && otherCard.IsOwnedByPlayer != card.IsOwnedByPlayer)
            {
                card = card.IncrementVersion();
                state = cardSvc.Update(state, card);
            }
        }
        return (state, card, this);
    }

    public (GameState state, Card card, Card otherCard, IOnCardMovedEffect effect) OnOtherCardMoved(GameState state, Card card, Card otherCard, BoardPos prevPosition, IServiceProvider serviceProvider)
    {
        // Reacts to any opposing unit's move; prevPosition is not consulted, so the version
        // changes wherever that unit went.
        if (otherCard.CardType == CardType.Unit && otherCard.IsOwnedByPlayer != card.IsOwnedByPlayer)
        {
            var cardSvc = serviceProvider.GetRequiredService<ICardService>();
            card = card.IncrementVersion();
            state = cardSvc.Update(state, card);
        }
        return (state, card, otherCard, this);
    }
}
