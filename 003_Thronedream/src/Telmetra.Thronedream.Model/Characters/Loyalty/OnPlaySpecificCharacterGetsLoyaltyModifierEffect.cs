/*
 * Defines a generated card effect that, when its card is played, changes the loyalty of one named
 * character card by Amount. GetDescription and GetPlayerExplanation choose their wording by the
 * sign of Amount. ToEffectCore hands SpecificCardID and Amount to a core object. OnPlay applies
 * the change through ICharacterService. The IRelatedCardsEffect members link this card to its
 * target while that target is outside the knowledge deck.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Characters.Loyalty;

internal class OnPlaySpecificCharacterGetsLoyaltyModifierEffect : EffectBase, IOnPlayEffect, IMutuallyExclusiveLoyaltyEffect,
    IDefiningCharacteristicEffect, IRelatedCardsEffect
{
    /// <summary>
    /// These shared static lists are returned as they are by GetPlayerExplanation, so callers get
    /// the same instance on every call. Their text states a change of one, which matches the -1 and
    /// +1 amounts the factory creates.
    /// </summary>
    private static readonly List<string> _PlayerExplanations_Hurts = new List<string>()
    {
        "<title>Hurts Character</title> - When this is played, the named character gets -1 <loyalty>"
    };

    private static readonly List<string> _PlayerExplanations_Reassures = new List<string>()
    {
        "<title>Reassures Character</title> - When this is played, the named character gets +1 <loyalty>"
    };

    /// <summary>
    /// This is the ID of the target card. It is resolved through ICardService against whatever
    /// state is passed in on each call, rather than being kept as a Card.
    /// </summary>
    public readonly int SpecificCardID;
    public readonly int Amount;

    public OnPlaySpecificCharacterGetsLoyaltyModifierEffect(double value, int specificCardID, int amount)
        : base(value)
    {
        SpecificCardID = specificCardID;
        Amount = amount;
    }

    public override string GetDescription (EffectContext context)
    {
        Card specificCard = context.ServiceProvider
            .GetRequiredService<ICardService>()
            .GetCard(context.State, SpecificCardID);

        // Any Amount that is not positive, zero included, is described as hurting.
        if (Amount > 0)
            return "Reassures " + specificCard.Name;
        else
            return "Hurts " + specificCard.Name;
    }

    public override IReadOnlyList<string> GetPlayerExplanation (EffectContext context)
    {
        if (Amount > 0)
            return _PlayerExplanations_Reassures;
        else
            return _PlayerExplanations_Hurts;
    }

    public override IEffectCore ToEffectCore (EffectContext context)
        => new OnPlaySpecificCharacterGetsLoyaltyModifierEffectCore(SpecificCardID, Amount);

    public GameState OnPlay (GameState state, Card card, IServiceProvider serviceProvider)
    {
        ICardService cardService = serviceProvider.GetRequiredService<ICardService>();
        ICharacterService characterService = serviceProvider.GetRequiredService<ICharacterService>();

        Card specifiedCard = cardService.GetCard(state, SpecificCardID);

        // The change is applied only when the character service allows it; otherwise the state
        // comes back unchanged. Only the state part of the returned tuple is kept.
        if (characterService.CanModifyLoyalty(state, specifiedCard, Amount))
        {
            state = characterService.ModifyLoyalty(state, specifiedCard, Amount).Item1;
        }

        return state;
    }

    IReadOnlyList<Card> IRelatedCardsEffect.GetRelatedCards (GameState state, Card card, IServiceProvider serviceProvider)
    {
        // Related cards are offered only while this card is in the relic zone or the hand, and
        // only if the target is not in the knowledge deck. Every other case yields an empty array.
        if (card.Zone == CardZone.Relic || card.Zone == CardZone.Hand)
        {
            Card specificCard = serviceProvider.GetRequiredService<ICardService>().GetCard(state, SpecificCardID);
            if (specificCard.Zone != CardZone.KnowledgeDeck)
                return new[] { specificCard };
        }

        return ImmutableArray<Card>.Empty;
    }

    /// <summary>
    /// Unlike GetRelatedCards, this requires the card to be in the relic zone, so a card in hand is
    /// never related here.
    /// </summary>
    bool IRelatedCardsEffect.IsRelatedTo (GameState state, Card card, Card targetCard, IServiceProvider serviceProvider)
        => card.Zone == CardZone.Relic && targetCard.ID == SpecificCardID && targetCard.Zone != CardZone.KnowledgeDeck;
}
