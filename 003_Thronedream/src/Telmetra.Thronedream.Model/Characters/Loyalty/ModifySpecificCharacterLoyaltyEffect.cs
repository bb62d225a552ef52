/*
 * Changes the loyalty of one card, named by SpecificCardID, by Amount, and can be used either as
 * an event choice or as an on-play effect. Both paths end in OnChosen, which looks the card up in
 * the given state and applies ICharacterService.ModifyLoyalty. Targeting and validity require the
 * card to be on the board, while relatedness only requires it to be in some zone other than None.
 * GetPossibleConcepts picks event names from the sign of Amount and the card's current loyalty.
 */
using Telmetra.Thronedream.Model.Effects;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Text;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Thronedream.Model.Zones;

namespace Telmetra.Thronedream.Model.Characters.Loyalty
{
    internal class ModifySpecificCharacterLoyaltyEffect : EffectBase, IEventEffect, IOnPlayEffect, ISpecificCardThreatEffect, ISpecificCardEffect, IMandatoryTargetOnPlayEffect, IRelatedCardsEffect
    {
        public int Amount { get; }
        public int SpecificCardID { get; }
        /// <summary>
        /// Set by the factory depending on whether it builds event effects, and passed unchanged
        /// into the core.
        /// </summary>
        public ModifySpecificCharacterLoyaltyEffectCore.EffectTypeEnum EffectType { get; }

        public ModifySpecificCharacterLoyaltyEffect(double value, int amount, int specificCardID, ModifySpecificCharacterLoyaltyEffectCore.EffectTypeEnum effectType) : base(value)
        {
            Amount = amount;
            SpecificCardID = specificCardID;
            EffectType = effectType;
        }

        public override string GetDescription(EffectContext context)
        {
            // The format always shows the sign: 2 becomes +2, -1 becomes -1 and 0 becomes 0.
            return $"{Amount:+#;-#;0} <loyalty> to {TextEmbed.Card(SpecificCardID)}";
        }

        public override IEffectCore ToEffectCore(EffectContext context) => new ModifySpecificCharacterLoyaltyEffectCore(SpecificCardID, Amount, EffectType);

        public GameState OnChosen(GameState state, IServiceProvider serviceProvider)
        {
            var cardService = serviceProvider.GetRequiredService<ICardService>();
            var card = cardService.GetCard(state, SpecificCardID);
            var characterService = serviceProvider.GetRequiredService<ICharacterService>();
            (state, var modifiedCard) = characterService.ModifyLoyalty(state, card, Amount);
            // The changed card returned by ModifyLoyalty is dropped; only the new state is
            // returned.
            return state;
        }

        /// <summary>
        /// The played card is ignored; the target is always the stored SpecificCardID.
        /// </summary>
        public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider) => OnChosen(state, serviceProvider);

        public bool HasTargets(GameState state, Card card, IServiceProvider serviceProvider)
        {
            var cardService = serviceProvider.GetRequiredService<ICardService>();
            var specificCard = cardService.GetCard(state, SpecificCardID);
            return specificCard.Zone == CardZone.Board;
        }

        public IReadOnlyList<EventEffectConcept> GetPossibleConcepts(GameState state, IServiceProvider serviceProvider)
        {
            var cardService = serviceProvider.GetRequiredService<ICardService>();
            var specificCard = cardService.GetCard(state, SpecificCardID);
            if (Amount < 0)
            {
                // A negative Amount at or above the card's current loyalty picks Refusal and
                // Betrayal; for example, Amount -1 against loyalty 3 fails this check and yields A
                // Doubt and A Grievance.
                if (Amount >= specificCard.Loyalty)
                {
                    return new List<EventEffectConcept>()
                    {
                        new("Refusal"),
                        new("Betrayal"),
                    };
                }
                else
                {
                    return new List<EventEffectConcept>()
                    {
                        new("A Doubt"),
                        new("A Grievance"),
                    };
                }
            }
            else
            {
                // Zero is grouped with the positive amounts here and also yields An Oath and An
                // Accord.
                return new List<EventEffectConcept>()
                {
                    new("An Oath"),
                    new("An Accord"),
                };
            }
        }

        /// <summary>
        /// Checks the card passed in rather than looking SpecificCardID up again.
        /// </summary>
        public bool IsEffectStillValid(GameState state, Card specificCard) => specificCard.Zone == CardZone.Board;

        IReadOnlyList<Card> IRelatedCardsEffect.GetRelatedCards(GameState state, Card card, IServiceProvider serviceProvider)
        {
            var cardService = serviceProvider.GetRequiredService<ICardService>();
            var specificCard = cardService.GetCard(state, SpecificCardID);
            // Cards in zone None are not reported, but any other zone counts, not just the board.
            if (specificCard.Zone != CardZone.None)
                return new[] { specificCard };
            else
                return ImmutableArray<Card>.Empty;
        }

        /// <summary>
        /// Matches on the ID plus a zone other than None, the same rule GetRelatedCards uses.
        /// </summary>
        bool IRelatedCardsEffect.IsRelatedTo(GameState state, Card card, Card targetCard, IServiceProvider serviceProvider) => targetCard.ID == SpecificCardID && targetCard.Zone != CardZone.None;
    }
}
