using System;

namespace Telmetra.Thronedream.Model.Zones.Board
{
    [Flags]
    public enum TraversalRules
    {
        None = 0,
        AllowMovementFromEmpty = 1 << 0,
        AllowMovementFromOccupied = 1 << 1,
        AllowMovementToEmpty = 1 << 2,
        AllowMovementToOccupied = 1 << 3,
        EmptyToOccupiedIgnoresAccessLinks = 1 << 4,
        OccupiedToEmptyIgnoresAccessLinks = 1 << 5,
        OccupiedToOccupiedIgnoresAccessLinks = 1 << 6,

        // Units move from location to location along their access links; threat units, placed on empty cells, enter a location through its access links.
        Default = AllowMovementFromEmpty | AllowMovementFromOccupied | AllowMovementToOccupied
    }
}
