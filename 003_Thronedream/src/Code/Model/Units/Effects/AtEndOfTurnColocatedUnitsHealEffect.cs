/*
 * Heals damaged friendly units that share a board position with the card carrying this effect, at
 * end of turn, and supplies the text shown to players. OnEndOfTurn gets the board and unit
 * services, walks the resident cards at the card's position, and passes the game state through
 * each heal in turn. It returns the final state together with the card, which may have been
 * updated. The description and explanation wording depends on whether the carrying card is a
 * location or local condition.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.EndTurn;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Units.Effects;
using Telmetra.Thronedream.Model.Zones.Board;
using System;
using System.Collections.Generic;

namespace Telmetra.Thronedream.Model.Units.Effects
{
    public class AtEndOfTurnColocatedUnitsHealEffect : EffectBase, IOnEndOfTurnEffect, IAntiAggressivelyThemedEffect
    {
        /// <summary>
        /// These static lists are returned directly, so every caller receives the same list
        /// instance.
        /// </summary>
        static readonly List<string> _PlayerExplanations_ThisLocation = new()
        {
            "<title>Heals X</title> - At end of turn, friendly units in this location heal X damage"
        };
        static readonly List<string> _PlayerExplanations_SameLocation = new()
        {
            "<title>Heals X</title> - At end of turn, friendly units in the same location heal X damage"
        };

        /// <summary>
        /// Damage healed per qualifying unit. For example, an Amount of 2 on a unit with 3 damage
        /// is passed to HealUnit as 2.
        /// </summary>
        public int Amount { get; }
        public bool UseAdditionalLanguage { get; }

        [JsonIgnore]
        public EndOfTurnOrder Order => EndOfTurnOrder.Standard;

        public AtEndOfTurnColocatedUnitsHealEffect(double value, int amount, bool useAdditionalLanguage) : base(value)
        {
            Amount = amount;
            UseAdditionalLanguage = useAdditionalLanguage;
        }

        public override string GetDescription(EffectContext context)
        {
            var cardType = context.Card.CardType;
            switch(cardType)
            {
                case CardType.LocalCondition:
                case CardType.Location:
                    return $"Heals {Amount}";
                default:
                    // Only non-location cards use the additional wording, so an Amount of 2 reads
                    // "Heals +2".
                    if(UseAdditionalLanguage)
                    {
                        return $"Heals +{Amount}";
                    }

                    return $"Heals {Amount}";
            }
        }

        public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
        {
            var cardType = context.Card.CardType;
            switch(cardType)
            {
                case CardType.LocalCondition:
                case CardType.Location:
                    return _PlayerExplanations_ThisLocation;
                default:
                    return _PlayerExplanations_SameLocation;
            }
        }

        public override IEffectCore ToEffectCore(EffectContext context)
        {
            // The core receives only UseAdditionalLanguage, not Amount.
            return new AtEndOfTurnColocatedUnitsHealEffectCore(UseAdditionalLanguage);
        }

        public (GameState State, Card Card) OnEndOfTurn(GameState state, Card card, IServiceProvider serviceProvider)
        {
            var boardService = serviceProvider.GetRequiredService<IBoardService>();
            var unitService = serviceProvider.GetRequiredService<IUnitService>();

            var residents = boardService.GetResidentCards(state, card.BoardPosition);
            for(int i = 0; i < residents.Length; i++)
            {
                var resident = residents[i];
                // Undamaged units, non-unit cards and units whose owner flag differs from the
                // carrying card are skipped.
                if(resident.CardType == CardType.Unit && resident.IsOwnedByPlayer == card.IsOwnedByPlayer && resident.Damage > 0)
                {
                    (state, resident) = unitService.HealUnit(state, resident, Amount);

                    // If the card is updated update our reference.
                    if(resident.ID == card.ID)
                    {
                        // The carrying card can be one of the healed residents, so returning the
                        // earlier reference would drop its heal.
                        card = resident;
                    }
                }
            }

            return (state, card);
        }
    }
}
