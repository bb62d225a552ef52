/*
 * Combat advantage or disadvantage: the effect reduces the damage one side deals in combats
 * involving the carrier's location. EffectsSameSide is compared with the carrier's ownership, and
 * that comparison picks the disadvantage or advantage icon and text. An optional
 * NearSpecificCardID narrows the effect to a named location ("at") or unit ("against"). The card
 * is looked up through ICardService each time it is described or related. ToEffectCore passes only
 * the side flag and that ID on. GetLocationWeight scores candidate locations when the effect is
 * placed as a local condition.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Telmetra.Thronedream.Model.Units.Effects
{
    public class ColocatedUnitsDealLessDamageEffect : EffectBase, Cards.Generation.Synthesis.ILocalConditionLocationChoosingEffect, IAntiAggressivelyThemedEffect, IRelatedCardsEffect
    {
        /// <summary>
        /// Several fixed explanation lists; GetPlayerExplanation picks exactly one of them.
        /// </summary>
        static readonly List<string> _PlayerExplanations_Advantage = new()
        {
            "<title><combatadv> Combat Advantage X</title> " +
                "- In combats in this card's location, the threat force will deal X less damage overall."
        };
        static readonly List<string> _PlayerExplanations_Advantage_At_Location = new()
        {
            "<title><combatadv> Combat Advantage X At Location</title> " +
                "- When this card is in a combat at the named location, the threat force will deal X less damage overall."
        };
        static readonly List<string> _PlayerExplanations_Advantage_Against_Unit = new()
        {
            "<title><combatadv> Combat Advantage X Against Unit</title> " +
                "- When this card is in a combat against the named unit, the threat force will deal X less damage overall."
        };
        static readonly List<string> _PlayerExplanations_Disadvantage = new()
        {
            "<title><combatdisadv> Combat Disadvantage X</title> " +
                "- In combats in this card's location, your force will deal X less damage overall."
        };

        public int Amount { get; }
        /// <summary>
        /// When this equals the carrier's IsOwnedByPlayer, the effect hurts the owner's own force
        /// and shows as a disadvantage.
        /// </summary>
        public bool EffectsSameSide { get; }
        public bool IsAdditionalEffect { get; }

        /// <summary>
        /// Set this before converting to a core effect
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(-1)]
        public int NearSpecificCardID { get; }

        /// <summary>
        /// An ID of -1 means no specific card. NearSpecificCardID is also declared to default to -1
        /// for JSON, so an absent value deserializes as "none" rather than 0.
        /// </summary>
        public ColocatedUnitsDealLessDamageEffect(int amount, bool effectsSameSide, double value, bool isAdditionalEffect = false, int nearSpecificCardID = -1) : base(value)
        {
            Amount = amount;
            EffectsSameSide = effectsSameSide;
            IsAdditionalEffect = isAdditionalEffect;
            NearSpecificCardID = nearSpecificCardID;
        }

        public override string GetDescription(EffectContext context)
        {
            var candBelongsToPlayer = context.Card.IsOwnedByPlayer;
            // Example: a player-owned carrier with EffectsSameSide false shows <combatadv>. The
            // same carrier with EffectsSameSide true shows <combatdisadv>.
            var advantageIcon = candBelongsToPlayer == EffectsSameSide ? "<combatdisadv>" : "<combatadv>";
            var cardText = "";
            // The ID is resolved against the current state, and the card's type picks the wording:
            // a location gives " at " plus its name, anything else gives " against " plus its
            // name.
            if(NearSpecificCardID != -1)
            {
                var cardService = context.ServiceProvider.GetRequiredService<ICardService>();
                var card = cardService.GetCard(context.State, NearSpecificCardID);
                if(card.CardType == CardType.Location)
                {
                    cardText = " at " + card.Name;
                } else
                {
                    cardText = " against " + card.Name;
                }
            }

            // Example: Amount 2, additional, advantage, tied to a location produces "+2<combatadv>
            // at " followed by the location's name.
            return $"{(IsAdditionalEffect ? "+" : "")}{Amount}{advantageIcon}{cardText}";
        }

        public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
        {
            var candBelongsToPlayer = context.Card.IsOwnedByPlayer;
            // The disadvantage text is returned before NearSpecificCardID is checked, so a
            // disadvantage never gets the "at" or "against" variants.
            if(candBelongsToPlayer == EffectsSameSide)
            {
                return _PlayerExplanations_Disadvantage;
            }

            if(NearSpecificCardID == -1)
            {
                return _PlayerExplanations_Advantage;
            }

            var cardService = context.ServiceProvider.GetRequiredService<ICardService>();
            var card = cardService.GetCard(context.State, NearSpecificCardID);
            if(card.CardType == CardType.Location)
            {
                return _PlayerExplanations_Advantage_At_Location;
            } else
            {
                return _PlayerExplanations_Advantage_Against_Unit;
            }
        }

        public override IEffectCore ToEffectCore(EffectContext context)
        {
            return new ColocatedUnitsDealLessDamageEffectCore(EffectsSameSide, NearSpecificCardID);
        }

        /// <summary>
        /// Only the same-side, self-weakening form counts as anti-aggressive for the synthesis
        /// checks.
        /// </summary>
        bool IAntiAggressivelyThemedEffect.IsAntiAggressivelyThemed()
        {
            return this.EffectsSameSide;
        }

        /// <summary>
        /// A same-side effect weighs every location equally. Otherwise the four orthogonal
        /// neighbours that hold a location card are counted, and the weight is (count + 1) squared.
        /// So 0 neighbours give 1, 2 give 9 and 4 give 25, strongly favouring well-connected
        /// locations.
        /// </summary>
        public double GetLocationWeight(GameState state, Card location, IServiceProvider serviceProvider)
        {
            if(EffectsSameSide)
            {
                return 1;
            }

            // Bigger weight when there are more locations around it.
            var boardService = serviceProvider.GetRequiredService<IBoardService>();
            var locationCount = 0;
            if(boardService.GetLocationCard(state, new BoardPos(location.BoardPosition.Row - 1, location.BoardPosition.Column)) != null)
            {
                locationCount++;
            }
            if(boardService.GetLocationCard(state, new BoardPos(location.BoardPosition.Row + 1, location.BoardPosition.Column)) != null)
            {
                locationCount++;
            }
            if(boardService.GetLocationCard(state, new BoardPos(location.BoardPosition.Row, location.BoardPosition.Column-1)) != null)
            {
                locationCount++;
            }
            if(boardService.GetLocationCard(state, new BoardPos(location.BoardPosition.Row, location.BoardPosition.Column+1)) != null)
            {
                locationCount++;
            }

            return (locationCount + 1) * (locationCount + 1);
        }

        /// <summary>
        /// Gives either the single referenced card or an empty array; nothing is cached.
        /// </summary>
        IReadOnlyList<Card> IRelatedCardsEffect.GetRelatedCards(GameState state, Card card, IServiceProvider serviceProvider)
        {
            if(NearSpecificCardID != -1)
            {
                var cardService = serviceProvider.GetRequiredService<ICardService>();
                var text = cardService.GetCard(state, NearSpecificCardID);
                return new[] { text };
            }
            return Array.Empty<Card>();
        }

        bool IRelatedCardsEffect.IsRelatedTo(GameState state, Card card, Card targetCard, IServiceProvider serviceProvider)
        {
            // Compares IDs only, so any card with the referenced ID counts as related and nothing
            // else does.
            return NearSpecificCardID != -1 && targetCard.ID == NearSpecificCardID;
        }
    }
}
