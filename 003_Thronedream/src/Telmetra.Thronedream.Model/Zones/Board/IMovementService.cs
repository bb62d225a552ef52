/*
 * Board movement for a card: whether it can move and which positions it may reach, optionally with
 * a validity explanation per position. It also performs the move itself and returns the resulting
 * state and card.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Zones.Board
{
    interface IMovementService
    {
        bool CanBeMoved(GameState state, Card card);
        ImmutableArray<BoardPos> GetPositionsMovableTo(GameState state, Card card);
        ImmutableArray<(BoardPos, ValidityExplanation)> GetPositionsMovableToWithValidity(GameState state, Card card);
        (GameState, Card) Move(GameState state, Card card, BoardPos boardPosition);
    }
}
