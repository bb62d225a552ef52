/*
 * Holds one board square as an immutable record: its position, the ID of the Location card placed
 * there, and the IDs of cards residing on it, with the With-methods returning altered copies
 * instead of changing this one.
 */
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Zones.Board
{
    public class BoardCell
    {
        public BoardPos Position { get; }
        public int LocationCardID { get; }
        public ImmutableList<int> ResidentCardIDs { get; }

        /// <summary>
        /// Json.NET uses this constructor when deserializing, so all three properties come from the
        /// stored data.
        /// </summary>
        [JsonConstructor]
        public BoardCell(BoardPos position, int locationCardID, ImmutableList<int> residentCardIDs)
        {
            Position = position;
            LocationCardID = locationCardID;
            ResidentCardIDs = residentCardIDs;
        }

        /// <summary>
        /// A locationCardID of -1 marks a square with no Location card, and the resident list
        /// starts empty.
        /// </summary>
        public BoardCell(BoardPos position, int locationCardID = -1)
            : this(position, locationCardID, ImmutableList<int>.Empty)
        { }

        public BoardCell WithLocationCardID(int locationCardID)
        {
            return new BoardCell(Position, locationCardID, ResidentCardIDs);
        }

        public BoardCell WithResidentCardIDs(ImmutableList<int> residentCardIDs)
        {
            return new BoardCell(Position, LocationCardID, residentCardIDs);
        }
    }
}
