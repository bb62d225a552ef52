using System;

namespace Telmetra.Thronedream.Core {
    [Flags]
    public enum AccessDirectionFlags {
        None = 0,
        North = 1,
        Up = North,
        East = 2,
        Right = East,
        South = 4,
        Down = South,
        West = 8,
        Left = West,
        // Open on the named side, towards the side of the neighbour it faces.
        NorthSouth = North,
        EastWest = East,
        SouthNorth = South,
        WestEast = West
    }
}
