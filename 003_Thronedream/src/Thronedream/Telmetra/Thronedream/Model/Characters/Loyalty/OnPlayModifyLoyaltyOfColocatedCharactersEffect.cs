/*
 * Defines an effect that, when its card is played, adds Amount, positive or negative, to the
 * loyalty of every other character card at the played card's board position. OnPlay applies the
 * change. PredictAffectedCardsOnPlay lists beforehand the characters a play would touch, using the
 * same resident cards and the same exclusion of the played card.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Characters.Loyalty;

internal class OnPlayModifyLoyaltyOfColocatedCharactersEffect : EffectBase, IOnPlayEffect, IPredictAffectedCardsOnPlay
{
    public int Amount { get; }

    public OnPlayModifyLoyaltyOfColocatedCharactersEffect (double value, int amount)
        : base(value)
    {
        Amount = amount;
    }

    public override string GetDescription (EffectContext context)
        => $"{Amount:+#;-#;0} <loyalty> to characters here";

    public override IEffectCore ToEffectCore (EffectContext context)
        => new OnPlayModifyLoyaltyOfColocatedCharactersEffectCore(Amount);

    public GameState OnPlay (GameState state, Card card, IServiceProvider serviceProvider)
    {
        IBoardService boardService = serviceProvider.GetRequiredService<IBoardService>();
        ICharacterService characterService = serviceProvider.GetRequiredService<ICharacterService>();

        ImmutableArray<Card> cards = boardService.GetResidentCards(state, card.BoardPosition);

        for (int i = 0; i < cards.Length; i++)
        {
            Card character = cards[i];
            // The played card is skipped even when it is a character, and so are residents that
            // are not characters.
            if (character == card || character.CardType != CardType.Character)
                continue;

            // Each resulting state feeds the next iteration, so the changes build up across
            // characters; only the state part of the tuple is kept.
            state = characterService.ModifyLoyalty(state, character, Amount).Item1;
        }

        return state;
    }

    ImmutableArray<Card> IPredictAffectedCardsOnPlay.PredictAffectedCardsOnPlay (GameState state, Card card, IServiceProvider serviceProvider)
    {
        IGameParameters gameParameters = serviceProvider.GetRequiredService<IGameParameters>();
        IBoardService boardService = serviceProvider.GetRequiredService<IBoardService>();

        List<Card>? affectedCards = null;
        ImmutableArray<Card> allCards = boardService.GetResidentCards(state, card.BoardPosition);

        for (int i = 0; i < allCards.Length; i++)
        {
            Card character = allCards[i];
            if (character == card || character.CardType != CardType.Character)
                continue;
            // A lowering always counts as affecting the character. A raise counts only while
            // loyalty is below the maximum, so a character already at the cap is left out of the
            // prediction.
            if (Amount < 0 || character.Loyalty < gameParameters.MaxCharacterLoyalty)
            {
                // The list is created only when the first match is found, so when nothing matches
                // the shared empty array is returned.
                affectedCards ??= new List<Card>();
                affectedCards.Add(character);
            }
        }

        return affectedCards == null ? ImmutableArray<Card>.Empty : ImmutableArray.ToImmutableArray(affectedCards);
    }
}
