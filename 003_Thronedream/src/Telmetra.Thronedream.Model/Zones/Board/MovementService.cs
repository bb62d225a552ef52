/*
 * Decides where a card on the board may move and carries out the move. Each query starts with
 * quick checks on the card: its zone, its remaining moves, and whether it may leave its current
 * position. It then runs a board traversal from that position, where leaving a position is gated
 * by remaining moves and CouldMoveOutOf, and entering one by CouldMoveInto. Move depends on
 * CanBeMovedTo and GetMoveCost, which halt the traversal on the target, and charges the returned
 * distance against MoveLeft before relocating the card.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Units.Effects;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;


namespace Telmetra.Thronedream.Model
{
	namespace Zones.Board
	{
		/// <summary>
		/// A class to manage cards moving along the board.
		/// </summary>
		internal class MovementService : IMovementService
		{
			private readonly IServiceProvider ServiceProvider;
			private readonly ICardService CardService;
			private readonly IBoardService BoardService;
			private readonly IZoneChangingService ZoneChangingService;
			private readonly IBoardTraverser BoardTraverser;
			private readonly IEffectService EffectService;

			public MovementService(
				IServiceProvider serviceProvider,
				ICardService cardService,
				IBoardService boardService,
				IZoneChangingService zoneChangingService,
				IBoardTraverser boardTraverser,
				IEffectService effectService)
			{
				ServiceProvider = serviceProvider;
				CardService = cardService;
				BoardService = boardService;
				ZoneChangingService = zoneChangingService;
				BoardTraverser = boardTraverser;
				EffectService = effectService;
			}

			/// <inheritdoc/>
			public bool CanBeMoved(GameState state, Card card)
			{
				// Cards that are exerted, have no moves left, or are held at their current
				// position by an enemy unit or a movement-preventing effect cannot move at all.
				if (card.Zone != CardZone.Board || card.IsExerted || card.MoveLeft <= 0 || !CouldMoveOutOf(state, card, card.BoardPosition))
					return false;

				// The immobile-until-attacked effect is looked up only for units, so other card
				// types ignore it here.
				if (card.CardType == CardType.Unit && EffectService.GetEffect<IUnitImmobileUntilAttackedEffect>(state, card) != null)
					return false;

				BoardPos startPos = card.BoardPosition;
				// The halt check stops at the first reached position other than the start, so a
				// destination exists exactly when at least one other position can be reached.
				BoardPos? destination = TraverseCardMovement(state, card, startPos, (s, pos, _) => pos != startPos).Destination;
				return destination.HasValue;
			}

			/// <inheritdoc/>
			public ImmutableArray<BoardPos> GetPositionsMovableTo(GameState state, Card card)
			{
				if (!CanBeMoved(state, card))
					return ImmutableArray<BoardPos>.Empty;

				BoardPos startPos = card.BoardPosition;
				ImmutableArray<BoardPos> possiblePositions = TraverseCardMovement(state, card, startPos).ReachedPositions;
				// The start position is dropped, because staying put is not a move.
				return possiblePositions.Remove(startPos).ToImmutableArray();
			}

			/// <inheritdoc/>
			public ImmutableArray<(BoardPos, ValidityExplanation)> GetPositionsMovableToWithValidity(GameState state, Card card)
			{
				if (!CanBeMoved(state, card))
					return ImmutableArray<(BoardPos, ValidityExplanation)>.Empty;

				BoardPos startPos = card.BoardPosition;
				var tuple = TraverseCardMovementWithValidity(state, card, startPos);
				ImmutableArray<(BoardPos, ValidityExplanation)> positionsWithValidity = tuple.PositionsWithValidity;

				// Entries for the start are removed, while explained rejections of other positions
				// stay in the result.
				return positionsWithValidity.RemoveAll(v => v.Item1 == startPos).ToImmutableArray();
			}

			/// <inheritdoc/>
			public bool CanBeMovedTo(GameState state, Card card, BoardPos boardPosition)
			{
				// Unlike CanBeMoved, this tests the target with CouldMoveInto before traversing,
				// so a rejected target skips the search entirely.
				if (card.Zone != CardZone.Board || card.MoveLeft <= 0 || !CouldMoveOutOf(state, card, card.BoardPosition) || !CouldMoveInto(state, card, boardPosition))
					return false;

				BoardPos startPos = card.BoardPosition;
				// True only when the destination reported by the halted traversal is the target
				// itself.
				BoardPos? possibleDestination = TraverseCardMovement(state, card, startPos, (s, pos, _) => pos == boardPosition).Destination;
				return possibleDestination?.Equals(boardPosition) ?? false;
			}

			/// <inheritdoc/>
			public (GameState, Card) Move(GameState state, Card card, BoardPos boardPosition)
			{
				if (!CanBeMovedTo(state, card, boardPosition))
					throw new ArgumentException("The card cannot be moved to the specified position.");

				// Cost is the traversal distance to the target, and MoveLeft is clamped at zero;
				// with MoveLeft 3 and cost 2 the card keeps 1.
				int moveCost = GetMoveCost(state, card, boardPosition);
				card = card.WithMoveLeft(Math.Max(0, card.MoveLeft - moveCost));
				// The card with its reduced MoveLeft is written into the state first, so the zone
				// change receives a state and card that agree.
				state = CardService.Update(state, card);
				(state, card) = ZoneChangingService.MoveCardToBoardAtPosition(state, card, boardPosition);

				// Only player-owned cards are exerted automatically when their moves run out.
				if (card.IsOwnedByPlayer && card.MoveLeft == 0)
					(state, card) = CardService.ExertCard(state, card);

				return (state, card);
			}

			/// <inheritdoc/>
			public int GetMoveCost(GameState state, Card card, BoardPos boardPosition)
			{
				// -1 marks a disallowed move; Move checks CanBeMovedTo first, so it never charges
				// this value.
				if (!CanBeMovedTo(state, card, boardPosition))
					return -1;

				BoardPos startPos = card.BoardPosition;
				(_, _, int cost) = TraverseCardMovement(state, card, startPos, (_, pos, _) => pos == boardPosition);
				return cost;
			}

			/// <inheritdoc/>
			public bool CouldMoveOutOf(GameState state, Card card, BoardPos boardPosition)
			{
				// Every card at the position is checked, whatever its owner: an enemy unit there
				// holds the moving card, and a movement-preventing effect on any card there can
				// veto leaving.
				ImmutableArray<Card> cardsAtLocation = BoardService.GetCardsAt(state, boardPosition);
				foreach (Card boardCard in cardsAtLocation)
				{
					if (boardCard.CardType == CardType.Unit && boardCard.IsOwnedByPlayer != card.IsOwnedByPlayer)
						return false;

					var effects = EffectService.GetEffects<IMovementPreventingEffect>(state, boardCard);
					foreach (var effect in effects)
						if (!effect.CouldMoveOutOf(state, boardCard, card, boardPosition, ServiceProvider))
							return false;
				}
				return true;
			}

			private ValidityExplanation CouldMoveInto(GameState state, Card card, BoardPos boardPosition)
			{
				// Rejections by the zone service are InvalidObvious and are left out of the
				// validity listing; effect vetoes instead name the blocking card.
				if (!ZoneChangingService.CanMoveCardToBoardAtPosition(state, card, boardPosition))
					return ValidityExplanation.InvalidObvious;

				bool enemyPresent = false;
				bool friendlyPresent = false;

				ImmutableArray<Card> cardsAtLocation = BoardService.GetCardsAt(state, boardPosition);
				foreach (Card boardCard in cardsAtLocation)
				{
					var effects = EffectService.GetEffects<IMovementPreventingEffect>(state, boardCard);
					foreach (var effect in effects)
					{
						if (!effect.CouldMoveInto(state, boardCard, card, boardPosition, ServiceProvider))
							return new ValidityExplanation(Validity.InvalidExplained, "Cannot move into location because of " + boardCard.Name);
					}

					if (boardCard.CardType == CardType.Unit)
					{
						if (boardCard.IsOwnedByPlayer == card.IsOwnedByPlayer)
							friendlyPresent = true;
						else
							enemyPresent = true;
					}
				}

				// A character may enter a position holding enemy units only if a friendly unit is
				// also there: one enemy plus one friendly unit allows it, while enemies alone
				// reject it.
				if (card.CardType == CardType.Character && enemyPresent && !friendlyPresent)
					return new ValidityExplanation(Validity.InvalidExplained, "Cannot move a character into a location occupied by only enemy units");

				return ValidityExplanation.Valid;
			}

			private (ImmutableArray<BoardPos> ReachedPositions, BoardPos? Destination, int DistanceToDestination) TraverseCardMovement(GameState state, Card card, BoardPos startPosition, IBoardTraverser.TraversalPositionCheck? haltCheck = null)
			{
				// A position can be left only while its dist is below MoveLeft, so with MoveLeft 2
				// the search expands only from positions at dist 0 or 1.
				return BoardTraverser.Traverse(
					state,
					startPosition,
					haltCheck,
					(s, pos, dist) => dist < card.MoveLeft && CouldMoveOutOf(s, card, pos),
					(s, pos, dist) => CouldMoveInto(s, card, pos),
					TraversalRules.Default
				);
			}

			private (ImmutableArray<(BoardPos, ValidityExplanation)> PositionsWithValidity, BoardPos? Destination, int DistanceToDestination) TraverseCardMovementWithValidity(GameState state, Card card, BoardPos startPosition, IBoardTraverser.TraversalPositionCheck? haltCheck = null)
			{
				// invalidPos lists each explained rejection once, even if the traversal tests the
				// same position from several neighbours; reached positions are appended afterwards
				// as Valid.
				HashSet<BoardPos> invalidPos = new HashSet<BoardPos>();
				var positionsWithValidity = new List<(BoardPos, ValidityExplanation)>();
				(ImmutableArray<BoardPos> ReachedPositions, BoardPos? Destination, int DistanceToDestination) results = BoardTraverser.Traverse(
					state,
					startPosition,
					haltCheck,
					(s, pos, dist) => dist < card.MoveLeft && CouldMoveOutOf(s, card, pos),
					(s, pos, dist) =>
					{
						ValidityExplanation validity = CouldMoveInto(s, card, pos);
						if (validity.Validity == Validity.InvalidExplained && invalidPos.Add(pos))
							positionsWithValidity.Add((pos, validity));

						return validity;
					},
					TraversalRules.Default
				);

				foreach (BoardPos position in results.ReachedPositions)
					positionsWithValidity.Add((position, ValidityExplanation.Valid));

				return (positionsWithValidity.ToImmutableArray(), results.Destination, results.DistanceToDestination);
			}
		}
	}
}
