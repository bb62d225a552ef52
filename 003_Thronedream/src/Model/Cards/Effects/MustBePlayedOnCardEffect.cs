/*
 * Binds a card to a mandatory target card, identified by SpecificCardID. Play is allowed only
 * while that target exists, is in play and is not a pillaged location. The description reads
 * "Upgrades" when a local condition targets a location, and "Must be played on" otherwise. The
 * relation methods report the target unless it is in the trash, and the effect core passes on its
 * ID.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Locations;
using System;
using System.Collections.Generic;

namespace Telmetra.Thronedream.Model.Cards.Effects
{
    class MustBePlayedOnCardEffect : EffectBase, IMandatoryTargetOnPlayEffect, IRelatedCardsEffect
    {
        public int SpecificCardID { get; private set; }

        public MustBePlayedOnCardEffect(int specificCardID) : base(0)
        {
            SpecificCardID = specificCardID;
        }

        override public string GetDescription(EffectContext context)
        {
            var targetCard = context.ServiceProvider.GetRequiredService<ICardService>().GetCard(context.State, SpecificCardID);
            if (context.Card.CardType == CardType.LocalCondition && targetCard.CardType == CardType.Location)
            {
                return "Upgrades " + targetCard.Name;
            }
            else
            {
                return "Must be played on " + targetCard.Name;
            }
        }

        override public IEffectCore ToEffectCore(EffectContext context)
        {
            return new RelatedEffectCore(SpecificCardID);
        }

        public bool HasTargets(GameState state, Card card, IServiceProvider serviceProvider)
        {
            var cardService = serviceProvider.GetRequiredService<ICardService>();
            var locationPillaged = serviceProvider.GetRequiredService<ILocationPillagedDeterminer>();

            var specificCard = cardService.GetCard(state, SpecificCardID);

            // The pillage check applies only to Location targets. A card of any other type in play
            // always passes.
            return specificCard != null
                && specificCard.Zone == CardZone.Play
                && !(specificCard.CardType == CardType.Location && locationPillaged.IsLocationPillaged(specificCard));
        }

        IReadOnlyList<Card> IRelatedCardsEffect.GetRelatedCards(GameState state, Card card, IServiceProvider serviceProvider)
        {
            var c = serviceProvider.GetRequiredService<ICardService>().GetCard(state, SpecificCardID);
            // Only a target in the trash is excluded, so a target in any other zone is still
            // reported as related.
            if(c.Zone != CardZone.Trash)
            { 
                return new[] { c };
            }
            return Array.Empty<Card>();
        }

        bool IRelatedCardsEffect.IsRelatedTo(GameState state, Card card, Card targetCard, IServiceProvider serviceProvider)
        {
            // This repeats the trash-only exclusion of GetRelatedCards, comparing IDs directly
            // without looking the card up.
            return targetCard.ID == SpecificCardID
                && targetCard.Zone != CardZone.Trash;
        }
    }
}
