/*
 * Searches outward from a start cell over board positions, with each step costing 1 so a
 * position's distance is its step count from the start. Traverse repeatedly pops a position and
 * its distance from an ImmutableUpdateablePriorityQueue, records it, and consults three optional
 * callbacks: haltCheck ends the search there, exploreOutwardsCheck decides whether its neighbours
 * are examined, and exploreInwardsCheck decides whether a neighbour is queued. Explore builds one
 * neighbour, rejects it when off the board, already processed or blocked by TraversalRuleChecker
 * under the given TraversalRules, and returns the queue, possibly extended.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Zones.Board
{
  internal class BoardTraverser : IBoardTraverser
  {
    private readonly ILocationAtPositionGetter LocationAtPositionGetter;
    private readonly TraversalRuleChecker TraversalRuleChecker = new();

    public BoardTraverser(
			ILocationAtPositionGetter locationAtPositionGetter
    )
    {
      this.LocationAtPositionGetter = locationAtPositionGetter;
    }

    public (ImmutableArray<BoardPos> positionsVisited, BoardPos? endPosition, int distance) Traverse(
			GameState state,
			BoardPos startPosition, 
			IBoardTraverser.TraversalPositionCheck? haltCheck,
			IBoardTraverser.TraversalPositionCheck? exploreOutwardsCheck,
			IBoardTraverser.TraversalPositionCheck? exploreInwardsCheck,
			TraversalRules traversalRules
		)
    {
			// Positions already processed; passed to Explore so they are not queued again.
			var encountered = ImmutableHashSet<BoardPos>.Empty;

			ImmutableUpdateablePriorityQueue<BoardPos, int> nextPositions = new();
			// The start is queued alone at distance 0, so it is popped first and heads the visited
			// list.
			nextPositions = nextPositions.PushUpdate(startPosition, 0);

      var visited = new List<BoardPos>();
      while (!nextPositions.IsEmpty)
      {
	      (BoardPos currPos, int currDist, nextPositions) = nextPositions.Pop();
        // visited records every popped position in pop order.
        visited.Add(currPos);
	      var newEncountered = encountered.Add(currPos);
	      // ImmutableHashSet.Add returns the same instance when the item is already present, so an
	      // unchanged reference means this position was processed before and is skipped.
	      if (ReferenceEquals(encountered, newEncountered)) continue;
	      encountered = newEncountered;

	      // Halt is tested before exploring, so the halting position's neighbours are never
	      // queued; the tuple carries it and its distance.
	      if (haltCheck is not null && haltCheck(state, currPos, currDist))
	      {
		      return (ImmutableArray.ToImmutableArray(visited), currPos, currDist);
	      }

	      if (exploreOutwardsCheck is null || exploreOutwardsCheck(state, currPos, currDist))
	      {
		      // Neighbours are tried south, west, north, east; each Explore call returns the queue
		      // that feeds the next call.
		      nextPositions = Explore(state, encountered, nextPositions, currDist, currPos, AccessDirectionFlags.South, exploreInwardsCheck, traversalRules);
		      nextPositions = Explore(state, encountered, nextPositions, currDist, currPos, AccessDirectionFlags.West, exploreInwardsCheck, traversalRules);
		      nextPositions = Explore(state, encountered, nextPositions, currDist, currPos, AccessDirectionFlags.North, exploreInwardsCheck, traversalRules);
		      nextPositions = Explore(state, encountered, nextPositions, currDist, currPos, AccessDirectionFlags.East, exploreInwardsCheck, traversalRules);
	      }
      }

      // Queue exhausted without a halt: no end position and distance -1.
      return (ImmutableArray.ToImmutableArray(visited), null, -1);
    }

    /// <summary>
    /// Adds the next position in the given direction to nextPositions if it exists on the board, has not been visited and can be traversed to.
    /// </summary>
    private ImmutableUpdateablePriorityQueue<BoardPos, int> Explore(
			GameState state,
			ImmutableHashSet<BoardPos> visitedPositions,
			ImmutableUpdateablePriorityQueue<BoardPos, int> nextPositions,
      int currDist,
			BoardPos currPos,
			AccessDirectionFlags direction,
			IBoardTraverser.TraversalPositionCheck? exploreInwardsCheck,
			TraversalRules traversalRules
		)
    {
      BoardPos nextPos;

      // Set the next position in the direction we want to go.
      if ((direction & AccessDirectionFlags.North) == AccessDirectionFlags.North)
      {
        nextPos = new BoardPos(currPos.Row - 1, currPos.Column);
      }
      else if ((direction & AccessDirectionFlags.South) == AccessDirectionFlags.South)
      {
        nextPos = new BoardPos(currPos.Row + 1, currPos.Column);
      }
      else if ((direction & AccessDirectionFlags.West) == AccessDirectionFlags.West)
      {
        nextPos = new BoardPos(currPos.Row, currPos.Column - 1);
      }
      else if ((direction & AccessDirectionFlags.East) == AccessDirectionFlags.East)
      {
        nextPos = new BoardPos(currPos.Row, currPos.Column + 1);
      }
      else
      {
        throw new ArgumentException("Invalid direction.");
      }

      // See if it's off the board.
      if (nextPos.Row < 0)
      {
        return nextPositions;
      }
      if (nextPos.Row >= state.Board.Rows)
      {
        return nextPositions;
      }
      if (nextPos.Column < 0)
      {
        return nextPositions;
      }
      if (nextPos.Column >= state.Board.Columns)
      {
        return nextPositions;
      }

			// If we've visited that one already, don't use it.
			if (visitedPositions.Contains(nextPos))
      {
        return nextPositions;
      }

			// CanTraverse receives the card at the current position and the card at the neighbour;
			// either is null for a cell without a location.
			var nextLocationCard = LocationAtPositionGetter.GetLocationCard(state, currPos);
      var nextCard = LocationAtPositionGetter.GetLocationCard(state, nextPos);
      if (!TraversalRuleChecker.CanTraverse(traversalRules, direction, nextLocationCard, nextCard))
      {
        return nextPositions;
      }

			// The inward check sees the neighbour at its would-be distance currDist + 1, and
			// PushUpdate queues it at that distance.
			if (exploreInwardsCheck is null || exploreInwardsCheck(state, nextPos, currDist + 1))
			{
				nextPositions = nextPositions.PushUpdate(nextPos, currDist + 1);
			}

			return nextPositions;
    }
  }
}
