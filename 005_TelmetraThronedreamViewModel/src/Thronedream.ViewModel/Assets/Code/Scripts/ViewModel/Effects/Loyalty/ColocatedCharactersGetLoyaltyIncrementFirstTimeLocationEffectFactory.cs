/*
 * Builds the tooltip and icon for location effects that change a character's loyalty only the
 * first time. It reads the player's characters on the board once. It then passes over the typed
 * effect list twice: first to sum the signed loyalty amounts and check whether any character is
 * still eligible, then to write one tooltip section per source that still has eligible characters.
 * The sign of the sum picks the gain or lose wording and the icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.ViewModel.LocationEffects;

namespace Telmetra.Thronedream.ViewModel.Assets.Code.Scripts.ViewModel.LocationEffects.Effects
{
    class ColocatedCharactersGetLoyaltyIncrementFirstTimeLocationEffectFactory
        : LocationEffectFactory<ColocatedCharactersGetLoyaltyIncrementFirstTimeEffect>
    {
        private readonly IZoneService ZoneService;

        public ColocatedCharactersGetLoyaltyIncrementFirstTimeLocationEffectFactory(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            ZoneService = serviceProvider.GetRequiredService<IZoneService>();
        }

        protected override LocationEffectView CreateLocationEffectTyped(GameState state, Card location,
            IReadOnlyList<(Card Card, ColocatedCharactersGetLoyaltyIncrementFirstTimeEffect Effect)> cardEffects)
        {
            // Fetched once and reused by both passes, so both passes see the same set of player
            // characters.
            var characters = ZoneService.GetCards(state, CardType.Character, CardZone.Board,
                CardOwnershipQuery.Player);
            
            bool anyAffected = false;
            int totalLoyalty = 0;
            StringBuilder sb;

            for (int index = 0; index < cardEffects.Count; index++)
            {
                (Card card, ColocatedCharactersGetLoyaltyIncrementFirstTimeEffect effect) = cardEffects[index];
                // The sum includes sources that have no eligible character left, so the gain/lose
                // wording follows every source's amount, not only the sources listed below.
                totalLoyalty += effect.GetLoyaltyChangeAmount(card);
                
                // A character is eligible when it is not the source card itself and its ID is not
                // yet in the effect's EffectedCards; the second pass repeats this exact test to
                // list them.
                bool isAnyAffected = characters.Any(c => c != card && !effect.EffectedCards.Contains(c.ID));
                if (!isAnyAffected)
                    continue;
                
                anyAffected = true;
            }

            // No view when every source has already reached all current characters, or when the
            // amounts cancel out, e.g. +1 and -1 give 0.
            if (!anyAffected)
                return null;
            
            if (totalLoyalty == 0)
                return null;

            // The sign of the total picks the verb: +2 gives gain and -1 gives lose; zero has
            // already been ruled out above.
            sb = new StringBuilder("When some characters enter this location, they will " +
                                   (totalLoyalty > 0 ? "gain" : "lose") + " loyalty (but only for the first or next time).\n\nSources:");
            for (int index = 0; index < cardEffects.Count; index++)
            {
                (Card card, ColocatedCharactersGetLoyaltyIncrementFirstTimeEffect effect) = cardEffects[index];
                int amount = effect.GetLoyaltyChangeAmount(card);
                
                List<Card> affected = characters.Where(c => c != card && !effect.EffectedCards.Contains(c.ID)).ToList();
                // Sources with no eligible character get no section in the tooltip.
                if (affected.Count <= 0)
                    continue;

                sb.AppendLine();
                // Character and Unit sources are worded as someone met; any other card type is
                // worded as a place entered.
                if (card.CardType == CardType.Character || card.CardType == CardType.Unit)
                {
                    // The format +#;-#;0 puts an explicit sign on nonzero values: 2 prints +2, -3
                    // prints -3 and 0 prints 0.
                    sb.Append($"{amount:+#;-#;0} Loyalty from meeting {card.Name}, for the following character(s):");
                }
                else
                {
                    sb.Append($"{amount:+#;-#;0} Loyalty from entering {card.Name}, for the following character(s):");
                }

                foreach (Card changed in affected)
                {
                    sb.AppendLine();
                    sb.Append($"  - {changed.Name}");
                }
            }
            
            // The view carries only an icon and no number; the amounts appear only in the tooltip.
            return new LocationEffectView(
                CreateIcons(totalLoyalty > 0 ? "resource:Icons/le-first-time-loyalty"
                    : "resource:Icons/le-first-time-disloyalty"),
                sb.ToString()
                );
        }
    }
}
