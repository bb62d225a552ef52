/*
 * An action that shifts the damage assigned to one card by a signed amount. Its plain label shows
 * the raw card ID, and its readable label shows the card's name, looked up through the card
 * service.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Model.Cards;
using System;

namespace Telmetra.Thronedream.Model.Actions
{
    public class ModifyDamageDistributionAction : IGameAction
    {
        public readonly int CardID;
        public readonly int DamageDelta;

        public ModifyDamageDistributionAction(int cardID, int damageDelta)
        {
            this.CardID = cardID;
            this.DamageDelta = damageDelta;
        }

        public override string ToString()
        {
            return $"{nameof(ModifyDamageDistributionAction)}: {this.CardID} {this.DamageDelta}";
        }

        public string ToString(GameState state, IServiceProvider serviceProvider)
        {
            try
            {
                var cardService = serviceProvider.GetRequiredService<ICardService>();
                var card = cardService.GetCard(state, this.CardID);
                // The format puts a plus sign on positive values, a minus on negative ones and
                // shows zero as 0, so 3 becomes "+3" and -2 becomes "-2".
                return $"Modify Damage Distribution: {card.Name} {this.DamageDelta:+#;-#;0}";
            }
            catch
            {
                // Falls back to the ID-based label if the card service is not registered or the
                // card lookup throws.
                return this.ToString();
            }
        }
    }
}
