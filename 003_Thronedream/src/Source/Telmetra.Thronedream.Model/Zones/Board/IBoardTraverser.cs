/*
 * Walks the board from a start position under the given TraversalRules. Optional checks, each
 * given the state, a position and its distance, decide where to halt and whether to explore
 * outwards or inwards. The walk returns the positions visited, the end position if there is one,
 * and a distance.
 */
using System.Collections.Immutable;
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Zones.Board
{
    interface IBoardTraverser
    {
        /// <summary>
        /// Called with the state, a candidate position and its distance from the start.
        /// </summary>
        delegate bool TraversalPositionCheck(GameState state, BoardPos position, int distance);

        (ImmutableArray<BoardPos> positionsVisited, BoardPos? endPosition, int distance) Traverse(
            GameState state,
            BoardPos startPosition,
            TraversalPositionCheck? haltCheck,
            TraversalPositionCheck? exploreOutwardsCheck,
            TraversalPositionCheck? exploreInwardsCheck,
            TraversalRules traversalRules);
    }
}
