/*
 * Adds a signed amount of one resource to the cost of one target card, found by its ID. Playing or
 * choosing the effect reads the card through ICardService, adds the amount to its Cost and writes
 * the card back. It then appends a CardCostModifiedStateChange to the state. The description texts
 * and event concepts both depend on the sign of Amount: a negative amount is a reduction, and zero
 * or more is an increase. The relation checks report the target only while both the effect's own
 * card and the target are in hand.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Events;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Telmetra.Thronedream.Model.Text;
using Telmetra.Thronedream.Model.Threat;

namespace Telmetra.Thronedream.Model.Cards.Effects
{
    class ChangeSpecificCardCostEffect : EffectBase, IEventEffect, ISpecificCardThreatEffect, IOnPlayEffect, IRelatedCardsEffect
    {
        public Resource Resource { get; }
        public int Amount { get; }

        public int TargetID { get; }

        /// <summary>
        /// ISpecificCardThreatEffect reads this alias of TargetID. JsonIgnore keeps it out of
        /// serialized output, so only TargetID is stored.
        /// </summary>
        [JsonIgnore]
        public int SpecificCardID => TargetID;

        public ChangeSpecificCardCostEffect(Resource resource, int amount, int targetID, double value) : base(value)
        {
            Resource = resource;
            Amount = amount;
            TargetID = targetID;
        }

        override public string GetDescription(EffectContext context)
        {
            var targetCard = context.ServiceProvider.GetRequiredService<ICardService>().GetCard(context.State, TargetID);
            // On a card the text is short ("X costs -N"), and without a card it is a full
            // sentence. The sign comes from the literal text and the embedded amount stays
            // positive. For example, Amount -2 gives "costs -" followed by 2 of the resource.
            if (context.Card != null)
            {
                if(Amount < 0)
                {
                    return targetCard.Name + " costs -" + TextEmbed.Resource(new ResourceAmount(Resource, -Amount));
                }
                else
                {
                    return targetCard.Name + " costs +" + TextEmbed.Resource(new ResourceAmount(Resource, Amount));
                }
            }
            else
            {
                if (Amount < 0)
                {
                    return "Reduce the cost of playing " + targetCard.Name + " by " + TextEmbed.Resource(new ResourceAmount(Resource, -Amount));
                }
                else
                {
                    return "Increase the cost of playing " + targetCard.Name + " by " + TextEmbed.Resource(new ResourceAmount(Resource, Amount));
                }
            }
        }

        override public IEffectCore ToEffectCore(EffectContext context)
        {
            var effectCard = context.Card;
            // A real core is built only when there is no card, or when the card is a global
            // condition the player does not own. Every other case gets a SilentEffectCore.
            if (effectCard == null || (effectCard.CardType == CardType.GlobalCondition && !effectCard.IsOwnedByPlayer))
            {
                return new ChangeSpecificCardCostEffectCore(TargetID, Amount, Resource);
            }
            else
            {
                return new SilentEffectCore();
            }
        }

        public GameState OnChosen(GameState state, IServiceProvider serviceProvider)
        {
            var cardService = serviceProvider.GetRequiredService<ICardService>();

            var targetCard = cardService.GetCard(state, TargetID);

            // The amount is added to the existing cost. For example, a cost of 3 gold plus (gold,
            // -2) becomes 1. The factory limits how negative Amount can start.
            var newCost = targetCard.Cost + new ResourceAmount(Resource, Amount);
            targetCard = targetCard.WithCost(newCost);
            state = cardService.Update(state, targetCard);

            // The state change is built from the already-updated state. It carries the delta, not
            // the resulting cost.
            var stateChange = new CardCostModifiedStateChange(state, new ResourceAmount(Resource, Amount), targetCard.ID);
            state = state.AddStateChange(stateChange);

            return state;
        }

        public IReadOnlyList<EventEffectConcept> GetPossibleConcepts(GameState state, IServiceProvider serviceProvider)
        {
            // Reductions get positive concepts and anything else gets negative ones. An Amount of
            // zero falls into the increase branch.
            if(Amount < 0)
            {
                return new List<EventEffectConcept>()
                {
                    new EventEffectConcept("An Opportunity", "opportunity"),
                    new EventEffectConcept("An Inspiration", "inspiration"),
                };
            }
            else
            {
                return new List<EventEffectConcept>()
                {
                    new EventEffectConcept("An Obstacle", "obstacle"),
                    new EventEffectConcept("A Complication", "complication"),
                };
            }
        }

        public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider)
        {
            // The played card is ignored, so playing this effect does exactly what choosing it as
            // an event does.
            return OnChosen(state, serviceProvider);
        }

        public bool IsEffectStillValid(GameState state, Card specificCard)
        {
            // A threat on the specific card lasts only while that card remains in hand.
            return specificCard.Zone == CardZone.Hand;
        }

        IReadOnlyList<Card> IRelatedCardsEffect.GetRelatedCards(GameState state, Card card, IServiceProvider serviceProvider)
        {
            var targetCard = serviceProvider.GetRequiredService<ICardService>().GetCard(state, TargetID);
            // Both the card that carries this effect and the target must be in hand. Otherwise no
            // related cards are reported.
            if (card.Zone != CardZone.Hand)
            {
                return ImmutableArray<Card>.Empty;
            }
            if (targetCard.Zone != CardZone.Hand)
            {
                return ImmutableArray<Card>.Empty;
            }
            return new Card[] { targetCard };
        }

        bool IRelatedCardsEffect.IsRelatedTo(GameState state, Card card, Card targetCard, IServiceProvider serviceProvider)
        {
            // This applies the same hand-only rule as GetRelatedCards, but for a single candidate
            // card.
            return card.Zone == CardZone.Hand && targetCard.ID == TargetID && targetCard.Zone == CardZone.Hand;
        }
    }
}
