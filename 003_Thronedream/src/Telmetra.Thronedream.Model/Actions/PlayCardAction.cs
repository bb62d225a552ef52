/*
 * An action that plays a card by its ID, optionally at a board position. The readable label names
 * the card, looked up through the card service, and adds the position only when one is set.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using System;

namespace Telmetra.Thronedream.Model.Actions
{
    public class PlayCardAction : IGameAction
    {
        public readonly int CardID;
        /// <summary>
        /// Both null and BoardPos.Undefined mean that no position is given.
        /// </summary>
        public readonly BoardPos? BoardPosition;

        public PlayCardAction(int cardID, BoardPos? boardPosition)
        {
            this.CardID = cardID;
            this.BoardPosition = boardPosition;
        }

        public override string ToString()
        {
            return $"{nameof(PlayCardAction)}: {this.CardID} {this.BoardPosition}";
        }

        public string ToString(GameState state, IServiceProvider serviceProvider)
        {
            try
            {
                var cardService = serviceProvider.GetRequiredService<ICardService>();
                var card = cardService.GetCard(state, this.CardID);
                // The null test comes first, so a missing position never reaches the comparison
                // with Undefined; both cases leave the position out of the label.
                if (this.BoardPosition is null || this.BoardPosition == BoardPos.Undefined)
                {
                    return $"Play Card \"{card.Name}\"";
                }
                else
                {
                    return $"Play Card \"{card.Name}\" at {this.BoardPosition}";
                }
            }
            catch
            {
                // Any failure, including a missing card service or an unknown card ID, falls back
                // to the label with the raw ID and position.
                return this.ToString();
            }
        }
    }
}
