/*
 * Implements the Rebuilds X end-of-turn effect. At turn end it finds the location at the holder
 * card's position and removes up to Amount damage. The repair happens only if the location service
 * allows it and no character not owned by the player stands at that position. An optional
 * SpecificLocationID restricts the effect to one location card and makes that card count as
 * related; -1 means unrestricted. The description has three forms, chosen by that ID first and
 * then by UseAdditionalLanguage.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.EndTurn;
using Telmetra.Thronedream.Model.Zones;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Story;
using Telmetra.Thronedream.Model.StateChanges;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;

namespace Telmetra.Thronedream.Model.Locations.Effects
{
    public class AtEndOfTurnLocationRepairsDamageEffect : OnEndOfTurnEffectBase, IRelatedCardsEffect,
        IAntiAggressivelyThemedEffect
    {
        public int Amount { get; }

        public bool UseAdditionalLanguage { get; }

        /// <summary>
        /// DefaultValue(-1) with DefaultValueHandling.Ignore keeps the unrestricted value out of
        /// serialized JSON; the constructor's -1 default matches it.
        /// </summary>
        [DefaultValue(-1)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int SpecificLocationID { get; }

        public AtEndOfTurnLocationRepairsDamageEffect(double value, int amount, bool useAdditionalLanguage, int specificLocationID = -1) : base(value)
        {
            Amount = amount;
            UseAdditionalLanguage = useAdditionalLanguage;
            SpecificLocationID = specificLocationID;
        }

        public override string GetDescription(EffectContext context)
        {
            // A specific location takes priority over UseAdditionalLanguage. Its card is looked up
            // by ID in the current state so its name can be shown. The leading plus sign appears
            // only in the specific and additional-language forms.
            if (SpecificLocationID != -1)
            {
                var cardService = context.ServiceProvider.GetRequiredService<ICardService>();
                var specificLocation = cardService.GetCard(context.State, SpecificLocationID);

                return $"+{Amount}<rebuilds> at {specificLocation.Name}";
            }
            else if (UseAdditionalLanguage)
            {
                return $"+{Amount}<rebuilds>";
            }
            else
            {
                return $"{Amount}<rebuilds>";
            }
        }

        private static readonly List<string> _PlayerExplanations = new List<string>()
        {
            "<title><rebuilds> Rebuilds X</title> - At end of turn, rebuild X damage from the location this card is in. <control> is rebuilt before <defense>."
        };
        public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
        {
            return _PlayerExplanations;
        }

        public override IEffectCore ToEffectCore(EffectContext context)
        {
            return new AtEndOfTurnLocationRepairsDamageEffectCore(UseAdditionalLanguage, SpecificLocationID);
        }

        public override (GameState State, Card Card) OnEndOfTurn(GameState state, Card card, IServiceProvider serviceProvider)
        {
            var boardService = serviceProvider.GetRequiredService<IBoardService>();
            var locationService = serviceProvider.GetRequiredService<ILocationService>();

            var location = boardService.GetLocationCard(state, card.BoardPosition);

            if (location != null)
            {
                // A restricted effect does nothing while its holder sits at any other location.
                if (SpecificLocationID != -1 && location.ID != SpecificLocationID)
                {
                    return (state, card);
                }

                // The amount is clamped to the current damage because CanBeRepaired requires
                // Damage >= amount: Amount 3 with Damage 1 repairs 1. With no damage the amount is
                // 0, CanBeRepaired rejects it, and nothing changes.
                int amount = Math.Min(Amount, location.Damage);

                if (locationService.CanBeRepaired(state, location, amount))
                {
                    var cards = boardService.GetCardsAt(state, location.BoardPosition);

                    bool anyNonPlayerCharacter = false;
                    // Any character at the position that is not owned by the player blocks the
                    // whole repair; the loop stops at the first one found.
                    for (int i = 0; i < cards.Length; ++i)
                    {
                        var cardAtLocation = cards[i];
                        if (cardAtLocation.CardType == CardType.Character && !cardAtLocation.IsOwnedByPlayer)
                        {
                            anyNonPlayerCharacter = true;
                            break;
                        }
                    }

                    // Only the returned state is kept; the holder card is returned as given, since
                    // the repair changes the location card, not the holder.
                    if (!anyNonPlayerCharacter)
                    {
                        (state, location) = locationService.RepairLocation(state, location, amount);
                    }
                }
            }

            return (state, card);
        }

        public IReadOnlyList<Card> GetRelatedCards(GameState state, Card card, IServiceProvider serviceProvider)
        {
            // A restricted effect exposes its location, looked up by ID in the given state, as its
            // single related card.
            if (SpecificLocationID != -1)
            {
                var cardService = serviceProvider.GetRequiredService<ICardService>();
                var specificLocation = cardService.GetCard(state, SpecificLocationID);
                return new Card[] { specificLocation };
            }
            else
            {
                return Array.Empty<Card>();
            }
        }

        public bool IsRelatedTo(GameState state, Card card, Card targetCard, IServiceProvider serviceProvider)
        {
            // An unrestricted effect is related to no card.
            return (SpecificLocationID != -1 && targetCard.ID == SpecificLocationID);
        }
    }
}
