/*
 * An on-play effect that destroys its own card. When played, the card is moved out of play with
 * cardWasPlayed set, and the only predicted affected card is the card itself. The effect has zero
 * value and a null player explanation, and its core is always a new
 * OnPlayRemoveFromPlayEffectCore. Any other instance of this class counts as similar.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Zones;

namespace Telmetra.Thronedream.Model.Cards.Effects;

internal class OnPlayRemoveFromPlayEffect : IOnPlayEffect, IPredictAffectedCardsOnPlay
{
    /// <summary>
    /// The value is a constant 0, so it is left out of JSON serialization.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public double Value => 0;

    public string GetDescription(EffectContext context)
    {
        return $"Destroy this card";
    }

    public IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
    {
        return null;
    }

    public IEffectCore ToEffectCore(EffectContext context)
    {
        return new OnPlayRemoveFromPlayEffectCore();
    }

    public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider)
    {
        var zoneChangingService = serviceProvider.GetRequiredService<IZoneChangingService>();
        (state, _) = zoneChangingService.MoveCardToOutOfPlay(state, card, cardWasPlayed: true);
        return state;
    }

    public bool IsSimilarTo(IEffect other)
    {
        return other is OnPlayRemoveFromPlayEffect;
    }

    ImmutableArray<Card> IPredictAffectedCardsOnPlay.PredictAffectedCardsOnPlay(GameState state, Card card, IServiceProvider serviceProvider)
    {
        return new[] { card }.ToImmutableArray();
    }
}
