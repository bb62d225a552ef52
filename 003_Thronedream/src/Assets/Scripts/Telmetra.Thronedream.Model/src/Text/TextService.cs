/*
 * Expands card embeds in display text. Each ##id## marker, as written by TextEmbed.Card, is
 * replaced by that card's current name from the card service.
 */
using System;
using System.Text.RegularExpressions;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Text
{
    class TextService : ITextService
    {
        private readonly ICardService CardService;

        public TextService(ICardService cardService)
        {
            CardService = cardService;
        }


        public string HandleEmbeds(GameState state, string text)
        {
            // Example: "Ask ##7##" becomes "Ask " followed by card 7's name. A digit run too long
            // for int makes int.Parse throw.
            text = CardIDRegex.Replace(text, (Match m) =>
            {
                int id= int.Parse(m.Groups[1].Value);
                Card card = CardService.GetCard(state, id);
                return card.Name;
            });

            return text;
        }

        private static readonly Regex CardIDRegex = new Regex(@"##(\d+)##", RegexOptions.Compiled);
    }
}
