/*
 * Immutable record added by DamageLocation. It holds the post-change state, the location's ID and
 * position, and the damage amount requested. WasOwnershipLost is true whenever the location is not
 * player-owned after the change.
 */
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.StateChanges;
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Locations
{
    public class LocationPillagedStateChange : StateChange
    {
        public int LocationID { get; }
        public BoardPos BoardPosition { get; }
        public int Damage { get; }
        public bool WasOwnershipLost { get; }

        public LocationPillagedStateChange(GameState postChangeState,
            int locationID, BoardPos boardPosition, int damage, bool wasOwnershipLost)
            : base(postChangeState)
        {
            LocationID = locationID;
            BoardPosition = boardPosition;
            Damage = damage;
            WasOwnershipLost = wasOwnershipLost;
        }
    }
}
