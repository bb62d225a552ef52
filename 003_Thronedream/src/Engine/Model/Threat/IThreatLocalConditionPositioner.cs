/*
 * Picks a given number of board positions for a threat's initial local conditions, optionally
 * biased toward pivotal adjacency. The calling code should keep drawing from the ImmutableRandom
 * returned with the positions.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Threat
{
    interface IThreatLocalConditionPositioner
    {
        (BoardPos[] Positions, ImmutableRandom Random) GetInitialConditionLocalPositions(
            GameState state,
            ImmutableRandom random,
            int numPositions,
            bool biasTowardsPivotalAdjacency
        );
    }
}
