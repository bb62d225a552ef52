/*
 * Builds marker strings to place in display text: ##id## for a card, which
 * TextService.HandleEmbeds later replaces with the card's name, and angle-bracket tags for
 * resources.
 */
using System;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Text
{
    public static class TextEmbed
    {
        public static string Card(Card card)
        {
            return Card(card.ID);
        }

        public static string Card(int id)
        {
            return $"##{id}##";
        }

        public static string Resource(Resource resource)
        {
            return resource switch
            {
                Core.Resource.Gold => "<gold>",
                Core.Resource.Supplies => "<supplies>",
                Core.Resource.Influence => "<influence>",
                _ => throw new ArgumentOutOfRangeException(nameof(resource), resource, null)
            };
        }

        public static string Resource(ResourceAmount resourceAmount)
        {
            return resourceAmount.ToString().Replace("G", "<gold>").Replace("S", "<supplies>").Replace("I", "<influence>");
        }
    }
}
