/*
 * An event effect that repairs a fixed amount on one location, chosen by card ID. It mirrors the
 * specific-location damage event, but has no on-play or validity hooks. OnChosen looks the card up
 * in the current state, asks the location service to repair it, and keeps only the new state. The
 * effect reports that single location as its related card.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Text;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Locations.Effects
{
    internal class RepairSpecificLocationEventEffect : EffectBase, IEventEffect, ISpecificCardEffect, IRelatedCardsEffect
    {
        public int Amount { get; }
        public int SpecificCardID { get; }
        public BoardPos BoardPosition { get; }

        public RepairSpecificLocationEventEffect(double value, int amount, int specificCardID, BoardPos boardPosition)
            : base(value)
        {
            Amount = amount;
            SpecificCardID = specificCardID;
            BoardPosition = boardPosition;
        }

        /// <summary>
        /// The card is embedded by ID, so the text follows the card that ID resolves to.
        /// </summary>
        public override string GetDescription(EffectContext context) => $"Rebuild {Amount} damage from {Text.TextEmbed.Card(SpecificCardID)}";

        public override IEffectCore ToEffectCore(EffectContext context)
            => new RepairSpecificLocationEventEffectCore(SpecificCardID, Amount);

        /// <summary>
        /// The full Amount is passed to RepairLocation. Unlike RepairLocationEffect, it is not
        /// clamped here to the card's current damage.
        /// </summary>
        public GameState OnChosen(GameState state, IServiceProvider serviceProvider)
        {
            var card = serviceProvider.GetRequiredService<ICardService>().GetCard(state, SpecificCardID);
            state = serviceProvider.GetRequiredService<ILocationService>().RepairLocation(state, card, Amount).Item1;
            return state;
        }

        /// <summary>
        /// The same two concepts are returned whatever the state.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<EventEffectConcept> GetPossibleConcepts(GameState state, IServiceProvider serviceProvider)
        {
            var effectConcepts = new List<EventEffectConcept>();
            effectConcepts.Add(new EventEffectConcept("Reconstruction", "reconstruction"));
            effectConcepts.Add(new EventEffectConcept("Fortification", "fortification"));
            return effectConcepts;
        }

        /// <summary>
        /// Always returns exactly one card, the location looked up by SpecificCardID.
        /// </summary>
        IReadOnlyList<Card> IRelatedCardsEffect.GetRelatedCards(GameState state, Card card, IServiceProvider serviceProvider)
        {
            var location = serviceProvider.GetRequiredService<ICardService>().GetCard(state, SpecificCardID);
            return new Card[] { location };
        }

        /// <summary>
        /// A card counts as related only when its ID equals SpecificCardID.
        /// </summary>
        bool IRelatedCardsEffect.IsRelatedTo(GameState state, Card card, Card targetCard, IServiceProvider serviceProvider)
        {
            return targetCard.ID == SpecificCardID;
        }
    }
}
