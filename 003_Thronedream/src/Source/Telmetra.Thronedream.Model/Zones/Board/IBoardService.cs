/*
 * Reads the board in a GameState. It finds the location, resident and other cards at a position,
 * and checks whether two positions are linked. It also lists adjacent and linked neighbours, and
 * gives the shortest path length from a position to a player-owned location.
 */
using System.Collections.Immutable;

using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Zones.Board
{
    interface IBoardService
    {
        /// <summary>
        /// The result is nullable, so a position can have no location card.
        /// </summary>
        Card? GetLocationCard(GameState state, BoardPos boardPosition);
        ImmutableArray<Card> GetResidentCards(GameState state, BoardPos boardPosition);
        ImmutableArray<Card> GetCardsAt(GameState state, BoardPos boardPosition);
        bool ArePositionsLinked(GameState state, BoardPos pos, BoardPos otherPos);
        ImmutableArray<BoardPos> GetAdjacentPositions(GameState state, BoardPos boardPosition);
        ImmutableArray<BoardPos> GetLinkedPositions(GameState state, BoardPos boardPosition);
        int GetShortestPathToPlayerOwnedLocationLength(GameState state, BoardPos boardPosition);
    }
}
