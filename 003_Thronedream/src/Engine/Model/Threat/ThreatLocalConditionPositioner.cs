/*
 * Chooses a set of board positions for new threat local conditions by growing a connected cluster.
 * GetInitialConditionLocalPositions first checks the request against the number of player location
 * cards on the board. It then calls PickNextPosition once per position, passing the positions
 * picked so far and threading the ImmutableRandom through every call so each draw advances the
 * same random state. The first pick comes from the player's locations, and each later pick comes
 * from positions linked to any position already picked. Picks are uniform, or weighted by
 * ProximityToPivotalThreatsWeighter when the bias flag is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Threat
{
    /// <summary>
    /// Picks board positions for threat local conditions.
    /// </summary>
    internal class ThreatLocalConditionPositioner : IThreatLocalConditionPositioner
    {
        private readonly IZoneService ZoneService;
        private readonly IProbabilityService ProbabilityService;
        private readonly IBoardService BoardService;
        /// <summary>
        /// Supplies per-position weights, used only when the caller asks for a bias towards pivotal
        /// threats.
        /// </summary>
        private readonly ProximityToPivotalThreatsWeighter ProximityToPivotalThreatsWeighter;
    
        public ThreatLocalConditionPositioner(
            IZoneService zoneService,
            IProbabilityService probabilityService,
            IBoardService boardService,
            ProximityToPivotalThreatsWeighter proximityToPivotalThreatsWeighter)
        {
            ZoneService = zoneService;
            ProbabilityService = probabilityService;
            BoardService = boardService;
            ProximityToPivotalThreatsWeighter = proximityToPivotalThreatsWeighter;
        }
    
        /// <summary>
        /// Picks positions for local conditions. The first position is picked from the player's cards on the board,
        /// each further one from the positions linked to those already picked.
        /// </summary>
        public (BoardPos[] Positions, ImmutableRandom Random) GetInitialConditionLocalPositions(
            GameState state,
            ImmutableRandom random,
            int numPositions,
            bool biasTowardsPivotalAdjacency
        )
        {
            var playerLocations = ZoneService.GetCards(state, CardType.Location, CardZone.Board, CardOwnershipQuery.Player).ToList();
            // Only the player's location count is checked here. Later picks draw from linked
            // positions, so PickNextPosition can still run out of candidates and throw
            // InvalidOperationException.
            if (numPositions > playerLocations.Count)
                throw new ArgumentOutOfRangeException(nameof(numPositions), "The number of positions requested is greater than the number of possible positions.");
            var result = new List<BoardPos>();
            for (int i = 0; i < numPositions; i++)
            {
                var (pickedPos, nextRandom) = PickNextPosition(state, random, result, biasTowardsPivotalAdjacency);
                // The returned random replaces the local one so the next pick continues from the
                // advanced state. The final value is returned so the caller can store it.
                random = nextRandom;
                result.Add(pickedPos);
            }
            return (result.ToArray(), random);
        }
    
        private (BoardPos Position, ImmutableRandom Random) PickNextPosition(
            GameState state,
            ImmutableRandom random,
            IReadOnlyList<BoardPos> pickedPositions,
            bool biasTowardsPivotalAdjacency
        )
        {
            var legalPositions = new List<BoardPos>();
            // With nothing picked yet, the candidates are the player's location positions on the
            // board.
            if (pickedPositions.Count == 0)
            {
                // Add all the player's location positions.
                var playerLocations = ZoneService.GetCards(state, CardType.Location, CardZone.Board, CardOwnershipQuery.Player);
                foreach (var location in playerLocations)
                    legalPositions.Add(location.BoardPosition);
            }
            else
            {
                // The set starts with every picked position. A linked position is therefore added
                // only once, even if several picked positions link to it, and a picked position
                // never becomes a candidate again. For example, if picked A and picked B both link
                // to C, C is added once.
                var pickedPositionsHash = new HashSet<BoardPos>();
                for (int i = 0; i < pickedPositions.Count; i++)
                    pickedPositionsHash.Add(pickedPositions[i]);
                for (int i = 0; i < pickedPositions.Count; i++)
                {
                    var pos = pickedPositions[i];
                    var links = BoardService.GetLinkedPositions(state, pos);
                    for (int linkIndex = 0; linkIndex < links.Length; linkIndex++)
                    {
                        BoardPos link = links[linkIndex];
                        if (pickedPositionsHash.Add(link))
                            // New pos. Add it.
                            legalPositions.Add(link);
                    }
                }
            }
            if (legalPositions.Count == 0)
                throw new System.InvalidOperationException("No possible positions remain to pick from.");
    
            int positionPickIndex;
            if (biasTowardsPivotalAdjacency)
            {
                var weights = ProximityToPivotalThreatsWeighter.GetWeights(state, legalPositions, true);
                // NextDouble takes the random by ref and advances it. The drawn value selects an
                // index from the weights, which line up one-to-one with legalPositions.
                positionPickIndex = ProbabilityService.WeightedOutcomeDefaultFirst(weights, random.NextDouble(ref random));
            }
            else
            {
                // This is a uniform pick of an index from 0 to Count - 1, and the ref argument
                // advances the random state that is returned below.
                positionPickIndex = random.Next(legalPositions.Count, ref random);
            }
            return (legalPositions[positionPickIndex], random);
        }
    }
}
