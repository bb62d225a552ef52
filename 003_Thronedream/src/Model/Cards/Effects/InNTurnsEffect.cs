/*
 * Delays a list of on-play effects by a turn countdown. Each Tick does one of two things. While
 * more than one turn remains, it replaces itself on the card with a copy one turn lower and
 * records an InNTurnsEffectTickedStateChange. Otherwise it adds its history text, runs the trigger
 * effects in order and removes itself from the card. Enrichment returns a copy whose HistoryText
 * is the supplied artifact content.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.StartTurn;

namespace Telmetra.Thronedream.Model.Cards.Effects
{
    class InNTurnsEffect : EffectBase, IEffectThatNeedsAdditionalEnrichment
    {
        public int NumTurns { get; }
        public ImmutableArray<IOnPlayEffect> OnTriggerEffects { get; }
        public string HistoryText { get; }

        public InNTurnsEffect(double value, string historyText, int numTurns, ImmutableArray<IOnPlayEffect> onTriggerEffects) : base(value)
        {
            NumTurns = numTurns;
            OnTriggerEffects = onTriggerEffects;
            HistoryText = historyText;
        }

        override public string GetDescription(EffectContext context)
        {
            // A single trigger is shown inline. Several triggers each start a "<se>" segment, and
            // one "</se>" closes the text after the last one.
            if (OnTriggerEffects.Length == 1)
            {
                return $"In {NumTurns} turns: " + OnTriggerEffects[0].GetDescription(context);

            }
            else
            {
                return $"In {NumTurns} turns:" + string.Join("", OnTriggerEffects.Select(e => "<se>" + e.GetDescription(context))) + "</se>";
            }
        }

        override public IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
        {
            // Trigger effects that return no explanation list are filtered out before the lists
            // are flattened.
            return OnTriggerEffects
                .Select(e => e.GetPlayerExplanation(context))
                .Where(e => e is object)
                .SelectMany(e => e)
                .ToList();
        }

        override public IEffectCore ToEffectCore(EffectContext context)
        {
            return new InNTurnsEffectCore(NumTurns, OnTriggerEffects.Select(e => e.ToEffectCore(context)).ToImmutableArray());
        }

        public IEffectThatNeedsAdditionalEnrichment WithAdditionalEnrichment(string artifactContent)
        {
            return new InNTurnsEffect(Value, artifactContent, NumTurns, OnTriggerEffects);
        }

        public (GameState, Card) Tick(GameState state, Card card, IServiceProvider serviceProvider)
        {
            var cardService = serviceProvider.GetRequiredService<ICardService>();
            var effectService = serviceProvider.GetRequiredService<IEffectService>();

            // The effect fires on the tick that sees 1 or less. For example, NumTurns 3 ticks to 2
            // and then to 1, and fires on the third tick.
            if (NumTurns <= 1)
            {
                state = serviceProvider.GetRequiredService<IContextService>().AddHistoryText(state, HistoryText, null, card.ID);
                // Each trigger's result goes through GetUpdated, so the next trigger receives the
                // card as it exists in the new state.
                foreach (var triggerEffect in OnTriggerEffects)
                {
                    (state, card) = cardService.GetUpdated(triggerEffect.OnPlay(state, card, serviceProvider), card);
                }
                // The card is updated only after all triggers have run, so the final write removes
                // the effect from the latest copy of the card.
                card = effectService.RemoveEffect(card, this);
                state = cardService.Update(state, card);
            }
            else
            {
                var ownAfter = WithOneLessTurn();
                // The effect is matched by this instance. The next Tick runs on the replacement
                // copy that is now stored on the card.
                card = effectService.ReplaceEffect(card, this, ownAfter);
                state = cardService.Update(state, card);

                // The state change carries the remaining turn count after the decrement.
                var stateChange = new InNTurnsEffectTickedStateChange(state, card.ID, ownAfter.NumTurns);
                state = state.AddStateChange(stateChange);
            }

            return (state, card);
        }

        /// <summary>
        /// Value and HistoryText carry over unchanged, so only the countdown changes.
        /// </summary>
        private InNTurnsEffect WithOneLessTurn()
        {
            return new InNTurnsEffect(Value, HistoryText, NumTurns - 1, OnTriggerEffects);
        }
    }
}
