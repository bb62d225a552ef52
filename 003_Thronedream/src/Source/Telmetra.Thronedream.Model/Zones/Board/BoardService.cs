/*
 * Answers board queries for game rules: which cards sit at a cell, whether two cells connect,
 * which cells lie beside, linked to or within some steps of a cell, and how far a cell is from
 * home or a player-owned location. Cell contents are read from state.Board and resolved to cards
 * through state.CardList, while location lookups go through the injected
 * ILocationAtPositionGetter. The linked, reachable and path queries all hand the work to
 * IBoardTraverser.Traverse, differing only in the callbacks and TraversalRules they pass, and read
 * either its visited list or its distance. Nothing is kept between calls besides the three
 * injected services.
 */
using System;
using System.Collections.Immutable;

using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Zones.Board
{
  internal class BoardService : IBoardService
  {
    private readonly IGameParameters GameParameters;
    private readonly ILocationAtPositionGetter LocationAtPositionGetter;
    private readonly IBoardTraverser BoardTraverser;

    public BoardService(
      IGameParameters gameParameters,
      ILocationAtPositionGetter locationAtPositionGetter,
      IBoardTraverser boardTraverser
    )
    {
      // All three dependencies are required; a null one fails construction at once instead of at
      // the first query.
      this.GameParameters = gameParameters ?? throw new ArgumentNullException(nameof(gameParameters));
      this.LocationAtPositionGetter = locationAtPositionGetter ?? throw new ArgumentNullException(nameof(locationAtPositionGetter));
      this.BoardTraverser = boardTraverser ?? throw new ArgumentNullException(nameof(boardTraverser));
    }

    public Card? GetLocationCard(GameState state, BoardPos boardPosition)
    {
      return this.LocationAtPositionGetter.GetLocationCard(state, boardPosition);
    }

    public ImmutableArray<Card> GetResidentCards(GameState state, BoardPos boardPosition)
    {
      var cell = state.Board[boardPosition.Row, boardPosition.Column];

      var residentCardIDs = cell.ResidentCardIDs;
      // One card per resident ID, in the cell's stored order; a cell with no residents yields an
      // empty array.
      var cards = new Card[residentCardIDs.Count];
      for (int i = 0; i < residentCardIDs.Count; i++)
      {
        cards[i] = state.CardList[residentCardIDs[i]];
      }

      return ImmutableArray.ToImmutableArray(cards);
    }

		public ImmutableArray<Card> GetCardsAt(GameState state, BoardPos boardPosition)
		{
			var cell = state.Board[boardPosition.Row, boardPosition.Column];

			var residentCardIDs = cell.ResidentCardIDs;
			// The location card, if any, takes slot 0, then the residents follow; -1 in
			// LocationCardID means the cell has no location. E.g. location 7 with residents [3, 5]
			// gives length 3, ordered card 7, card 3, card 5.
			var cards = new Card[residentCardIDs.Count + (cell.LocationCardID == -1 ? 0 : 1)];
      if (cell.LocationCardID != -1)
      {
        cards[0] = state.CardList[cell.LocationCardID];
      }
      // Offset that shifts the residents past slot 0 when that slot holds the location card.
      int i0 = cell.LocationCardID == -1 ? 0 : 1;
			for (int i = 0; i < residentCardIDs.Count; i++)
			{
				cards[i + i0] = state.CardList[residentCardIDs[i]];
			}

			return ImmutableArray.ToImmutableArray(cards);
		}

    public bool ArePositionsLinked(GameState state, BoardPos pos, BoardPos otherPos)
    {
      // An undefined position is never linked to anything, not even to itself.
      if (pos.IsUndefined || otherPos.IsUndefined)
      {
        return false;
      }

      // Checked before the card lookups, so a cell counts as linked to itself even with no
      // location card.
      if (pos == otherPos)
      {
        return true;
      }

      // Both cells need a location card; an empty cell on either side means no link.
      var card = this.GetLocationCard(state, pos);
			if (card is null)
			{
				return false;
			}

			var otherCard = this.GetLocationCard(state, otherPos);
			if (otherCard is null)
			{
				return false;
			}

			// The cells must be orthogonal neighbours and both must open towards each other: a
			// lower row index is North, so for otherPos one row above, pos must allow North and
			// otherPos South. Diagonal or farther cells fall through to false.
			if (otherPos.Row == pos.Row - 1 && otherPos.Column == pos.Column && card.AccessDirection.HasFlag(AccessDirectionFlags.North) && otherCard.AccessDirection.HasFlag(AccessDirectionFlags.South))
			{
        return true;
			}
			if (otherPos.Row == pos.Row + 1 && otherPos.Column == pos.Column && card.AccessDirection.HasFlag(AccessDirectionFlags.South) && otherCard.AccessDirection.HasFlag(AccessDirectionFlags.North))
			{
				return true;
			}
			if (otherPos.Row == pos.Row && otherPos.Column == pos.Column - 1 && card.AccessDirection.HasFlag(AccessDirectionFlags.West) && otherCard.AccessDirection.HasFlag(AccessDirectionFlags.East))
			{
				return true;
			}
			if (otherPos.Row == pos.Row && otherPos.Column == pos.Column + 1 && card.AccessDirection.HasFlag(AccessDirectionFlags.East) && otherCard.AccessDirection.HasFlag(AccessDirectionFlags.West))
			{
				return true;
			}
      return false;
			}

    public ImmutableArray<BoardPos> GetAdjacentPositions(GameState state, BoardPos boardPosition)
    {
      // Neighbours are added north, south, west, east, skipping any off the board, so a corner
      // gives 2, an edge 3 and an inner cell 4; cards and access directions are not consulted.
      BoardPos[] adjacents = new BoardPos[4];
      int i = 0;

      // Add adjacent planes, making sure they aren't off the board.
      if (boardPosition.Row > 0)
      {
        adjacents[i++] = new(boardPosition.Row - 1, boardPosition.Column);
      }
      if (boardPosition.Row < state.Board.Rows - 1)
      {
        adjacents[i++] = new(boardPosition.Row + 1, boardPosition.Column);
      }
      if (boardPosition.Column > 0)
      {
        adjacents[i++] = new(boardPosition.Row, boardPosition.Column - 1);
      }
      if (boardPosition.Column < state.Board.Columns - 1)
      {
        adjacents[i++] = new(boardPosition.Row, boardPosition.Column + 1);
      }

      if (i < adjacents.Length)
      {
        Array.Resize(ref adjacents, i);
      }

      return ImmutableArray.ToImmutableArray(adjacents);
    }

		public ImmutableArray<BoardPos> GetWithAdjacentPositions(GameState state, BoardPos boardPosition)
		{
      BoardPos[] adjacents = new BoardPos[5];
      int i = 0;
      
      // The position itself goes first, followed by the same neighbours GetAdjacentPositions would
      // give, up to 5 entries.
      adjacents[i++] = boardPosition;

			// Add adjacent planes, making sure they aren't off the board.
			if (boardPosition.Row > 0)
			{
				adjacents[i++] = new(boardPosition.Row - 1, boardPosition.Column);
			}
			if (boardPosition.Row < state.Board.Rows - 1)
			{
				adjacents[i++] = new(boardPosition.Row + 1, boardPosition.Column);
			}
			if (boardPosition.Column > 0)
			{
				adjacents[i++] = new(boardPosition.Row, boardPosition.Column - 1);
			}
			if (boardPosition.Column < state.Board.Columns - 1)
			{
				adjacents[i++] = new(boardPosition.Row, boardPosition.Column + 1);
			}

			if (i < adjacents.Length)
			{
				Array.Resize(ref adjacents, i);
			}

			return ImmutableArray.ToImmutableArray(adjacents);
		}

    public ImmutableArray<BoardPos> GetLinkedPositions(GameState state, BoardPos boardPosition)
    {
			// Outward exploration is allowed only at distance 0, so Traverse visits the start plus
			// those neighbours it may step to under TraversalRules.Default; unlike
			// GetAdjacentPositions this obeys traversal rules.
			var allLinked = BoardTraverser.Traverse(
				state,
				boardPosition,
				haltCheck: null,
				exploreOutwardsCheck: (_, _, d) => d == 0, // Only explore outwards from the starting position.
				exploreInwardsCheck: null,
        TraversalRules.Default
			).positionsVisited;

			// The start is the first position Traverse pops, and Remove drops it here.
			return ImmutableArray.ToImmutableArray(allLinked.Remove(boardPosition));
    }

		public ImmutableArray<BoardPos> GetWithLinkedPositions(GameState state, BoardPos boardPosition)
		{
			var allLinked = BoardTraverser.Traverse(
				state,
				boardPosition,
				haltCheck: null,
				exploreOutwardsCheck: (_, _, d) => d == 0, // Only explore outwards from the starting position.
				exploreInwardsCheck: null,
				TraversalRules.Default
			).positionsVisited;

			return allLinked;
		}

		public ImmutableArray<BoardPos> GetReachablePositions(GameState state, BoardPos boardPosition, int numSteps)
		{
			if (numSteps < 0)
			{
				throw new ArgumentException("Number of steps must be non-negative.");
			}
      if (boardPosition.IsUndefined)
      {
        throw new ArgumentException("Board position must be defined.");
      }

			// Expanding while d <= numSteps - 1 visits cells up to numSteps steps away: with
			// numSteps 2, cells at distance 0 and 1 expand and cells at distance 2 are reached but
			// not expanded. With numSteps 0 nothing expands, so the result is empty once the start
			// is removed.
			var allLinked = BoardTraverser.Traverse(
				state, 
				boardPosition, 
				haltCheck: null, 
				exploreOutwardsCheck: (_, _, d) => d <= numSteps - 1, 
				exploreInwardsCheck: null, 
				TraversalRules.Default
			).positionsVisited;

			return ImmutableArray.ToImmutableArray(allLinked.Remove(boardPosition));
    }

		public ImmutableArray<BoardPos> GetWithReachablePositions(GameState state, BoardPos boardPosition, int numSteps)
		{
			if (numSteps < 0)
			{
				throw new ArgumentException("Number of steps must be non-negative.");
			}
			if (boardPosition.IsUndefined)
			{
				throw new ArgumentException("Board position must be defined.");
			}

			// Same traversal as GetReachablePositions but the start stays in the result, so
			// numSteps 0 yields just the start.
			return BoardTraverser.Traverse(
				state,
				boardPosition,
				haltCheck: null,
				exploreOutwardsCheck: (_, _, d) => d <= numSteps - 1,
				exploreInwardsCheck: null,
				TraversalRules.Default
			).positionsVisited;
		}

		public int GetShortestPathToPlayerOwnedLocationLength(GameState state, BoardPos boardPosition)
    {
			if (boardPosition.IsUndefined)
			{
				throw new ArgumentException("Board position must be defined.");
			}

			// Rules: can move to and from both empty and occupied spaces.
			var rules =
				TraversalRules.AllowMovementFromEmpty |
				TraversalRules.AllowMovementFromOccupied |
				TraversalRules.AllowMovementToOccupied |
				TraversalRules.AllowMovementToEmpty;

			// Returns the distance of the position where the search halts, or -1 from Traverse
			// when none qualifies. The halt check runs on every popped position, the start
			// included at distance 0, so a start that is home or player-owned gives 0.
			return BoardTraverser.Traverse(
				state, 
        boardPosition,
				(s, pos, d) =>
				{
          if (pos == this.GameParameters.HomePosition)
          {
            return true;
          }
          var card = GetLocationCard(s, pos);
          // IsOwnedByPlayer must be exactly true; a cell without a location card halts the search
          // only if it is the home position.
          return card is not null && card.IsOwnedByPlayer == true;
        },
				null, 
        null, 
        rules
			).distance;
    }
  }
}
