/*
 * Moves a card between zones: hand, casting, board, active conditions and out of play. Each move
 * returns a GameState with the card. The board and out-of-play moves have matching Can checks, and
 * the board also has a check for one specific position.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Zones
{
    interface IZoneChangingService
    {
        (GameState State, Card Card) MoveCardToHand(GameState state, Card card);
        (GameState State, Card Card) MoveCardToCasting(GameState state, Card card);
        bool CanMoveCardToBoard(GameState state, Card card);
        bool CanMoveCardToBoardAtPosition(GameState state, Card card, BoardPos boardPosition);
        (GameState State, Card Card) MoveCardToBoardAtPosition(GameState state, Card card, BoardPos boardPosition);
        (GameState State, Card Card) MoveCardToActiveConditions(GameState state, Card card);
        /// <summary>
        /// The out-of-play move also takes an optional flag telling whether the card was played.
        /// </summary>
        bool CanMoveCardToOutOfPlay(GameState state, Card card);
        (GameState State, Card Card) MoveCardToOutOfPlay(GameState state, Card card, bool cardWasPlayed = false);
    }
}
