/*
 * An event effect that deals a fixed amount of damage to one location card, identified by its card
 * ID. It also works as an on-play effect and reports that location as its related card. Both
 * OnChosen and OnPlay look up the card by SpecificCardID in the current state and pass it to the
 * location service. The surrounding code is given the stored ID, the board position and a check
 * that the card is still on the board.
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
using Telmetra.Thronedream.Model.Threat;

namespace Telmetra.Thronedream.Model.Locations.Effects
{
    internal class DamageSpecificLocationEventEffect : EffectBase, IEventEffect, IOnPlayEffect, ISpecificCardThreatEffect, ISpecificCardEffect, IRelatedCardsEffect
    {
        public int Amount { get; }
        public int SpecificCardID { get; }
        public BoardPos BoardPosition { get; }

        public DamageSpecificLocationEventEffect(double value, int amount, int specificCardID, BoardPos boardPosition)
            : base(value)
        {
            Amount = amount;
            SpecificCardID = specificCardID;
            BoardPosition = boardPosition;
        }

        /// <summary>
        /// The card is embedded by ID rather than by name, so the text follows whatever card that
        /// ID resolves to.
        /// </summary>
        public override string GetDescription(EffectContext context) => $"Deal {Amount} damage to {Text.TextEmbed.Card(SpecificCardID)}";

        public override IEffectCore ToEffectCore(EffectContext context)
            => new DamageSpecificLocationEventEffectCore(SpecificCardID, Amount);

        /// <summary>
        /// Looks the card up again in the state it is given, so any damage already on it is taken
        /// into account. The service returns a tuple, and only its new game state (Item1) is kept.
        /// </summary>
        public GameState OnChosen(GameState state, IServiceProvider serviceProvider)
        {
            var card = serviceProvider.GetRequiredService<ICardService>().GetCard(state, SpecificCardID);
            state = serviceProvider.GetRequiredService<ILocationService>().DamageLocation(state, card, Amount).Item1;
            return state;
        }

        /// <summary>
        /// The card being played is ignored; the damage always goes to SpecificCardID.
        /// </summary>
        public GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider) => OnChosen(state, serviceProvider);

        /// <summary>
        /// The same two concepts are returned whatever the state.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<EventEffectConcept> GetPossibleConcepts(GameState state, IServiceProvider serviceProvider)
        {
            var effectConcepts = new List<EventEffectConcept>();
            effectConcepts.Add(new EventEffectConcept("Devestation", "devestation"));
            effectConcepts.Add(new EventEffectConcept("Decay", "decay"));
            return effectConcepts;
        }

        /// <summary>
        /// The effect stays valid only while the target card is in the Board zone.
        /// </summary>
        public bool IsEffectStillValid(GameState state, Card specificCard)
            => specificCard.Zone == CardZone.Board;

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
