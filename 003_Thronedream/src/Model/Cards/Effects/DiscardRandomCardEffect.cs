/*
 * Discards one random card when played by calling IPlayService.DiscardRandomCard and keeping only
 * the returned state. The prediction calls the same service on the current state but keeps only
 * the card it reports and drops that state. No card to report gives an empty prediction.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Model.Effects;
using System;
using System.Collections.Immutable;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;

namespace Telmetra.Thronedream.Model.Cards.Effects
{
    class DiscardRandomCardEffect : EffectBase, IOnPlayEffect, IPredictAffectedCardsOnPlay
    {
        public DiscardRandomCardEffect(double value) : base(value)
        {}

        override public string GetDescription(EffectContext context)
        {
            return "Discard a random card";
        }

        override public IEffectCore ToEffectCore(EffectContext context)
        {
            return new DiscardRandomCardEffectCore();
        }

        public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider)
        {
            (state, _) = serviceProvider.GetRequiredService<IPlayService>().DiscardRandomCard(state);

            return state;
        }

        ImmutableArray<Card> IPredictAffectedCardsOnPlay.PredictAffectedCardsOnPlay(GameState state, Card card, IServiceProvider serviceProvider)
        {
            var c = serviceProvider.GetRequiredService<IPlayService>().DiscardRandomCard(state).discardedCard;
            // A null discarded card, for example when there is nothing to discard, results in an
            // empty array instead of a one-element array.
            if(c == null)
            {
                return ImmutableArray<Card>.Empty;
            }
            return new Card[] { c }.ToImmutableArray();
        }
    }
}
