/*
 * Scores candidate board positions by how close they are to pivotal threat units and pivotal
 * threat local conditions, returning one weight per position in input order. Threat units and
 * threat local conditions on the board are fetched once. Each position is then scored by Manhattan
 * distance against every pivotal card: certain exact or adjacent cases give maxWeight, an adjacent
 * linked position can give half of it, and anything else gives 1. The first position alone decides
 * whether the candidates are treated as empty spots or location spots, and this switches which
 * adjacency cases count.
 */
using System;
using System.Collections.Generic;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using System.Collections.Immutable;
using System.Linq;

namespace Telmetra.Thronedream.Model.Threat
{
    /// <summary>
    /// Produces weights based on how close the positions are to pivotal threat cards.
    /// </summary>
    internal class ProximityToPivotalThreatsWeighter
    {
        private readonly IZoneService ZoneService;
        private readonly IBoardService BoardService;
    
        public ProximityToPivotalThreatsWeighter(IZoneService zoneService, IBoardService boardService)
        {
            ZoneService = zoneService ?? throw new ArgumentNullException(nameof(zoneService));
            BoardService = boardService ?? throw new ArgumentNullException(nameof(boardService));
        }
    
        /// <summary>
        /// Returns an array of weights for each of the passed in positions.
        /// Array is the same number of elements and order as the passed in positions.
        /// </summary>
        public ImmutableArray<double> GetWeights(
            GameState state,
            IReadOnlyList<BoardPos> positions,
            bool weightAlsoLinked = false,
            double maxWeight = 6.0
        )
        {
            // Empty input returns early, so positions[0] below is only read when it exists.
            if (positions.Count == 0)
                return ImmutableArray<double>.Empty;
            
            // This is true when the first position has no location card, and the whole list is
            // then treated as the same kind of spot.
            bool needsLocationCard = BoardService.GetLocationCard(state, positions[0]) == null;
            var units = ZoneService.GetCards(state, CardType.Unit, CardZone.Board, CardOwnershipQuery.Threat);
            // Holds the location card under each threat unit, index-aligned with units. A null
            // entry means the unit stands on a spot with no location card.
            var unitPositions = units.Select(u => BoardService.GetLocationCard(state, u.BoardPosition)).ToImmutableArray();
            var primaryLocalConditions = ZoneService.GetCards(state, CardType.LocalCondition, CardZone.Board, CardOwnershipQuery.Threat);
            List<double> weights = new List<double>(positions.Count);
            for (int i = 0; i < positions.Count; i++)
            {
                BoardPos pos = positions[i];
                bool weightWithMax = false;
                bool weightWithHalf = false;
                for (int unitIndex = 0; unitIndex < units.Length; unitIndex++)
                {
                    Card card = units[unitIndex];
                    if (!card.IsPivotal)
                        continue;
                    // Row difference plus column difference is the Manhattan distance. A unit at
                    // (2,3) and a position at (3,4) give 1 and 1, a total of 2, which only the
                    // diagonal case below can accept.
                    var rowDist = Math.Abs(card.BoardPosition.Row - pos.Row);
                    var colDist = Math.Abs(card.BoardPosition.Column - pos.Column);
                    var totalDist = rowDist + colDist;
                    // This case sets the flag without breaking, so later units are still scanned,
                    // although the result is already maxWeight.
                    if (totalDist == 0)
                    {
                        // A pivotal unit is on this position.
                        weightWithMax = true;
                    }
                    else if (totalDist == 1)
                    {
                        // Pretty close, just weight with max.
                        if (!needsLocationCard)
                        {
                            // For location candidates, an adjacent pivotal unit that stands off
                            // any location gives maxWeight. An adjacent pivotal unit that stands
                            // on a location gives half, but only when linking is requested and the
                            // two positions are linked.
                            if (unitPositions[unitIndex] == null)
                            {
                                weightWithMax = true;
                                break;
                            }
                            else if (weightAlsoLinked && 
                                BoardService.ArePositionsLinked(state, pos, card.BoardPosition))
                                weightWithHalf = true;
                        }
                        else if (unitPositions[unitIndex] != null)
                        {
                            // For empty candidates, adjacency counts only when the pivotal unit
                            // stands on a location.
                            weightWithMax = true;
                            break;
                        }
                        
                    }
                    else if (needsLocationCard && rowDist == 1 && colDist == 1 && unitPositions[unitIndex] == null)
                    {
                        // Diagonal spot next to a pivotal unit, where the spot does not have a unit. Good spot to put an empty spot for other pivotal units.
                        weightWithMax = true;
                        break;
                    }
                }

                // Local conditions are checked even when the unit loop already set maxWeight. The
                // flags only ever turn on, so the outcome stays the same.
                for (int threatIndex = 0; threatIndex < primaryLocalConditions.Length; threatIndex++)
                {
                    Card card = primaryLocalConditions[threatIndex];
                    if (!card.IsPivotal)
                        continue;
                    int dist = Math.Abs(card.BoardPosition.Row - pos.Row) + Math.Abs(card.BoardPosition.Column - pos.Column);
                    if (dist == 0)
                    {
                        // A pivotal local condition is on this position.
                        weightWithMax = true;
                        break;
                    }
                    else if (dist == 1)
                    {
                        // Pretty close, just weight with max.
                        if (needsLocationCard)
                        {
                            // For empty candidates, any adjacent pivotal local condition gives
                            // maxWeight. For location candidates it gives half, but only when
                            // linking is requested and the positions are linked.
                            weightWithMax = true;
                            break;
                        }
                        else if (weightAlsoLinked && 
                            BoardService.ArePositionsLinked(state, pos, card.BoardPosition))
                            weightWithHalf = true;
                    }
                }
                // maxWeight wins over half. With the default 6.0, a position scores 6, 3 or 1.
                if (weightWithMax)
                    weights.Add(maxWeight);
                else if (weightWithHalf)
                    weights.Add(maxWeight / 2.0);
                else
                    weights.Add(1.0);

            }
            return weights.ToImmutableArray();
        }
    }
}
