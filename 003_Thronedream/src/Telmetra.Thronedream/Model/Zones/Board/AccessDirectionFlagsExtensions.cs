/*
 * Maps an access direction to its opposite, so Up gives Down and Left gives Right.
 */
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Zones.Board
{
    internal static class AccessDirectionFlagsExtensions
    {
        public static AccessDirectionFlags Invert(this AccessDirectionFlags direction)
        {
            // Flags are tested in the order Up, Down, Left, so a combined value such as Up|Left
            // yields Down, and any other value, including Right or no flag, falls through to Left.
            if ((direction & AccessDirectionFlags.Up) == AccessDirectionFlags.Up)
                return AccessDirectionFlags.Down;
            if ((direction & AccessDirectionFlags.Down) == AccessDirectionFlags.Down)
                return AccessDirectionFlags.Up;
            if ((direction & AccessDirectionFlags.Left) == AccessDirectionFlags.Left)
                return AccessDirectionFlags.Right;
            return AccessDirectionFlags.Left;
        }
    }
}
