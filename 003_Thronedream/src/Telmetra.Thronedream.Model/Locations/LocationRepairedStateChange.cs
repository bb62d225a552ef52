/*
 * Immutable record added by RepairLocation. It holds the post-change state, the location's ID and
 * position, and the amount of damage removed. Damage is -1 when a caller omits it.
 */
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.StateChanges;
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Locations
{
    public class LocationRepairedStateChange : StateChange
    {
        public int LocationID { get; }

        public BoardPos BoardPosition { get; }

        public int Damage { get; }

        public LocationRepairedStateChange(GameState postChangeState, int locationID, BoardPos boardPosition, int damage = -1)
            : base(postChangeState)
        {
            LocationID = locationID;
            BoardPosition = boardPosition;
            Damage = damage;
        }
    }
}
