using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Utility;
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Telmetra.Thronedream.Model.Zones
{
    /// <summary>
    /// Works on an immutable GameState. Every move returns the new state and card, and callers must
    /// continue with both or the move is lost.
    /// </summary>
    internal class ZoneChangingService : IZoneChangingService
    {
        #region Dependencies

        private readonly IServiceProvider ServiceProvider;
        private readonly ICardService CardService;
        private readonly IEffectService EffectService;
        private readonly Board.IBoardService BoardService;
        private readonly ILocationService LocationService;
        public ZoneChangingService(IServiceProvider serviceProvider,
            ICardService cardService, IEffectService effectService,
            Board.IBoardService boardService, ILocationService locationService)
        {
            ServiceProvider = serviceProvider;
            CardService = cardService;
            EffectService = effectService;
            BoardService = boardService;
            LocationService = locationService;
        }

        #endregion
        #region Move to Hand

        public bool CanMoveCardToHand(GameState state, Card card)
        {
            return card.Zone == CardZone.Deck;
        }

        /// <summary>
        /// Only cards still in the Deck can be drawn. The ID is ensured first because Hand and
        /// CardList are keyed by it.
        /// </summary>
        public (GameState State, Card Card) MoveCardToHand(GameState state, Card card)
        {
            // Error checking:
            if (!CanMoveCardToHand(state, card))
                throw new InvalidOperationException("The given card cannot be moved to the hand.");

            // Ensure the card has a valid ID
            (state, card) = CardService.EnsureCardHasIdentifier(state, card);

            // Update the card's zone
            card = card.WithZone(CardZone.Hand);

            // Update the game state
            state = state.WithHand(state.Hand.Add(card.ID))
                .WithCardList(state.CardList.SetItem(card.ID, card));

            // Built from the state that already holds the card in Hand, so the change records the
            // post-move state.
            var stateChange = new CardMovedToHandStateChange(state, card.ID);
            state = state.AddStateChange(stateChange);

            return (state, card);
        }

        #endregion
        #region Move to Casting

        public bool CanMoveCardToCasting(GameState state, Card card)
        {
            return card.Zone == CardZone.Deck;
        }

        public (GameState State, Card Card) MoveCardToCasting(GameState state, Card card)
        {
            // Error checking:
            if (!CanMoveCardToCasting(state, card))
                throw new InvalidOperationException("The given card cannot be moved to the casting zone.");

            // Ensure the card has an ID
            (state, card) = CardService.EnsureCardHasIdentifier(state, card);

            // Update the card's zone
            card = card.WithZone(CardZone.Casting);

            // Update the game state
            state = state
                .WithCastingCardID(card.ID)
                .WithHand(state.Hand.Remove(card.ID))
                .WithCardList(state.CardList.SetItem(card.ID, card));

            return (state, card);
        }

        #endregion
        #region Move to Board

        /// <summary>
        /// Action and GlobalCondition cards never go to the board, and a card out of play cannot
        /// come back this way.
        /// </summary>
        public bool CanMoveCardToBoard(GameState state, Card card)
        {
            return card.Zone != CardZone.OutOfPlay &&
                card.CardType != CardType.Action &&
                card.CardType != CardType.GlobalCondition;
        }

        public bool CanMoveCardToBoardAtPosition(GameState state, Card card, BoardPos boardPosition)
        {
            if (!CanMoveCardToBoard(state, card)) return false;

            // Off-grid positions are rejected before state.Board is indexed for the Location check
            // below.
            if (boardPosition.Row < 0 || boardPosition.Column < 0) return false;
            if (boardPosition.Row >= state.Board.Rows) return false;
            if (boardPosition.Column >= state.Board.Columns) return false;

            // If the card is already on the board, then it can't move back to its same position
            if (card.Zone == CardZone.Board && card.BoardPosition == boardPosition)
                return false;

            // Non-Location cards join the cell's residents, which may hold any number. Only a
            // Location needs the cell's single Location slot to be free.
            switch (card.CardType)
            {
                case CardType.Unit:
                    // Creatures can be moved to a cell on the board
                    return true;

                case CardType.Location:
                    // Locations can only be moved to an empty cell on the board
                    int locationCardID = state.Board[boardPosition.Row, boardPosition.Column].LocationCardID;
                    return locationCardID == -1;     // -1 means there is no Location card there yet
                default:
                    return true;
            }
        }

        /// <summary>
        /// A Location fills the cell's Location slot, and any other card joins ResidentCardIDs.
        /// Follow-up steps run in this order: state change, neighbour version bumps, ownership
        /// check, the card's own move effects, then effects of other cards in the new cell.
        /// </summary>
        public (GameState State, Card Card) MoveCardToBoardAtPosition(GameState state, Card card, BoardPos boardPosition)
        {
            // Check if the placement is valid
            if (!CanMoveCardToBoardAtPosition(state, card, boardPosition))
                throw new InvalidOperationException("The given card cannot be moved to the board at the specified position.");

            // Ensure the card has an ID
            (state, card) = CardService.EnsureCardHasIdentifier(state, card);

            // Get the new board state
            Immutable2DArray<BoardCell> newBoard = state.Board;
            // Captured before the card is updated, because the state change and the move effects
            // need where it came from.
            var oldZone = card.Zone;
            var oldPosition = card.BoardPosition;

            // Unassign this card from its old position (if applicable)
            bool previouslyOnBoard = card.Zone == CardZone.Board;
            // The old cell is cleared before the new one is filled, so the card ends up listed in
            // exactly one cell. The same-cell move is already refused by the check above.
            if (previouslyOnBoard)
            {
                newBoard = RemoveFromBoard(newBoard, card);
            }

            // Set it to its new position
            var boardCell = newBoard[boardPosition.Row, boardPosition.Column];
            if (card.CardType == CardType.Location)
            {
                boardCell = boardCell.WithLocationCardID(card.ID);
            }
            else 
            {
                boardCell = boardCell.WithResidentCardIDs(
                    boardCell.ResidentCardIDs.Add(card.ID));
            }
            // Set returns a new grid, so reassigning newBoard is what keeps the placement.
            newBoard = newBoard.Set(boardPosition.Row, boardPosition.Column, boardCell);

            // Update the card
            card = card.WithZone(CardZone.Board).WithBoardPosition(boardPosition);

            // Update the game state
            state = state
                .WithHand(state.Hand.Remove(card.ID))       // might not actually be in the hand
                .WithCardList(state.CardList.SetItem(card.ID, card))
                .WithBoard(newBoard);

            // Add a state change for each moved card (including new played cards)
            if (oldZone == CardZone.Board)
            {
                // A card already on the board records a move from oldPosition. A card from any
                // other zone counts as played to the board.
                var stateChange = new CardMovedStateChange(state, card.ID, oldPosition, boardPosition);
                state = state.AddStateChange(stateChange);
            }
            else
            {
                var stateChange = new CardPlayedToBoardStateChange(state, card, boardPosition);
                state = state.AddStateChange(stateChange);
            }

            // Increment the version of adjacent location cards
            if (card.CardType == CardType.Location)
            {
                // Only the four orthogonal neighbours are bumped. Off-grid neighbours of edge and
                // corner cells are skipped inside the helper.
                state = IncrementAdjacentLocationCard(state, boardPosition, -1, 0);
                state = IncrementAdjacentLocationCard(state, boardPosition, 1, 0);
                state = IncrementAdjacentLocationCard(state, boardPosition, 0, -1);
                state = IncrementAdjacentLocationCard(state, boardPosition, 0, 1);
            }

            if (card.CardType == CardType.Unit)
            {
                // Next, the player takes their choice of who owns that location:
                // If there is no Location card at the position, then this will do nothing
                Card locationCard = BoardService.GetLocationCard(state, boardPosition);
                // Only the state from the ownership check's result is kept.
                if (locationCard is not null)
                    state = LocationService.LocationOwnershipCheck(state, locationCard).Item1;
            }

            // Apply all movement effects that could be implemented by creatures or locations
            var cardMovedEffects = EffectService.GetEffects<IOnCardMovedEffect>(state, card);
            // Each effect gets the state and card left by the one before, so effect order matters
            // and the last card returned is what this method returns.
            foreach (var effect in cardMovedEffects)
            {
                (state, card, _) = effect.OnCardMoved(state, card, oldPosition, ServiceProvider);
            }

            // Cards at the same original, and same new positions could potentially trigger things as well
            // (Example: Ranger Patrol, the newly moved card is in a position where other cards could be moved up)
            var cardsInSamePos = BoardService.GetCardsAt(state, boardPosition);
            // The cell is read after this card's own effects ran. The list reflects the state at
            // that moment, and changes made during the loop do not alter which cards are visited.
            foreach (var cardAtPos in cardsInSamePos)
            {
                // A local copy is needed because a foreach variable cannot be reassigned by the
                // tuple deconstruction below.
                var otherCard = cardAtPos;
                if (otherCard.ID != card.ID)    // Effect were already applied to this one
                {
                    // Each OnOtherCardMoved call may also replace card, so the moved card returned
                    // at the end carries those changes too.
                    var otherCardMovedEffects = EffectService.GetEffects<IOnCardMovedEffect>(state, otherCard);
                    foreach (var effect in otherCardMovedEffects)
                    {
                        (state, otherCard, card, _) = effect.OnOtherCardMoved(state, otherCard, card, oldPosition, ServiceProvider);
                    }
                }
            }

            return (state, card);
        }

        #endregion
        #region Move to Active Conditions

        public bool CanMoveCardToActiveConditions(GameState state, Card card)
        {
            return (card.Zone == CardZone.Deck || card.Zone == CardZone.Casting || card.Zone == CardZone.Hand) &&
                card.CardType == CardType.GlobalCondition;
        }

        /// <summary>
        /// Hand.Remove runs whatever the source zone was. A card coming from the Deck or Casting is
        /// simply not found there.
        /// </summary>
        public (GameState State, Card Card) MoveCardToActiveConditions(GameState state, Card card)
        {
            // Error checking:
            // Card must be a Condition card
            if (!CanMoveCardToActiveConditions(state, card))
                throw new InvalidOperationException("The given card cannot be moved to the active conditions.");

            // Ensure the card has an ID
            (state, card) = CardService.EnsureCardHasIdentifier(state, card);

            // Update the card's zone
            card = card.WithZone(CardZone.Condition);

            // Update the game state
            state = state
                .WithHand(state.Hand.Remove(card.ID))
                .WithCardList(state.CardList.SetItem(card.ID, card))
                .WithActiveConditions(state.ActiveConditions.Add(card.ID));

            // Add a state change for it
            var stateChange = new CardPlayedToActiveConditionsStateChange(state, card.ID);
            state = state.AddStateChange(stateChange);

            return (state, card);
        }

        #endregion
        #region Move to Out of Play

        public bool CanMoveCardToOutOfPlay(GameState state, Card card)
        {
            // A card could theoretically be moved out of play from any zone
            return card.Zone != CardZone.OutOfPlay;
        }

        /// <summary>
        /// cardWasPlayed only reaches the state change. OnRemoved effects run first, while the card
        /// still has its old zone and position.
        /// </summary>
        public (GameState State, Card Card) MoveCardToOutOfPlay(GameState state, Card card, bool cardWasPlayed = false)
        {
            // Error checking:
            if (!CanMoveCardToOutOfPlay(state, card))
                throw new InvalidOperationException("The given card cannot be moved out of play.");

            // Ensure the card has an ID
            (state, card) = CardService.EnsureCardHasIdentifier(state, card);

            // Check for onRemoved effects
            var onRemovedEffects = EffectService.GetEffects<IOnRemovedEffect>(state, card);
            // Effects may replace the card, so oldZone and oldPosition below come from the card
            // the last effect returned.
            foreach (var effect in onRemovedEffects)
            {
                (state, card) = effect.OnRemoved(state, card, ServiceProvider);
            }

            // Get the new board state
            Immutable2DArray<BoardCell> newBoard = state.Board;
            var oldZone = card.Zone;
            var oldPosition = card.BoardPosition;

            // Unassign this card from its old position (if applicable)
            bool previouslyOnBoard = card.Zone == CardZone.Board;
            // RemoveFromBoard reads the card's BoardPosition, so it must run before the position
            // is reset to Undefined.
            if (previouslyOnBoard)
            {
                newBoard = RemoveFromBoard(state.Board, card);
            }

            // Update the card
            card = card.WithZone(CardZone.OutOfPlay).WithBoardPosition(BoardPos.Undefined);

            // Update the game state
            state = state
                .WithCastingCardID(state.CastingCardID == card.ID ? -1 : state.CastingCardID)       // Just in case the card was in casting
                .WithHand(state.Hand.Remove(card.ID))
                .WithActiveConditions(state.ActiveConditions.Remove(card.ID))
                .WithCardList(state.CardList.SetItem(card.ID, card))
                .WithBoard(newBoard);

            // Add a state change for it
            var stateChange = new CardRemovedFromPlayStateChange(state, card.ID, oldZone, oldPosition, cardWasPlayed);
            state = state.AddStateChange(stateChange);

            // Check if the card has any cards depending on it
            foreach (int cardID in state.Hand)
            {
                // Hand cards whose DependencyID is this card are removed recursively, so a chain
                // of dependents all leave play.
                var dependentCard = CardService.GetCard(state, cardID);
                if (dependentCard.DependencyID == card.ID)
                {
                    // foreach keeps iterating the Hand from before the loop, so a card that a
                    // nested call already removed can come up again. This check refuses it once
                    // its zone is OutOfPlay.
                    if (CanMoveCardToOutOfPlay(state, dependentCard))
                    {
                        // If it does depend on it, move it out of play as well
                        (state, dependentCard) = MoveCardToOutOfPlay(state, dependentCard, false);
                    }
                }
            }

            return (state, card);
        }

        #endregion
        #region Utility Functions

        /// <summary>
        /// Expects the card to still carry its board position. A Location resets the slot to -1,
        /// and any other card is dropped from the residents.
        /// </summary>
        private static Immutable2DArray<BoardCell> RemoveFromBoard(Immutable2DArray<BoardCell> board, Card card)
        {
            // Use the card's current position to remove it from the board
            var boardPosition = card.BoardPosition;

            var boardCell = board[boardPosition.Row, boardPosition.Column];
            if (card.CardType == CardType.Location)
            {
                // Clear the location card
                boardCell = boardCell.WithLocationCardID(-1);
            }
            else 
            {
                // Remove it from the resident cards
                boardCell = boardCell.WithResidentCardIDs(
                    boardCell.ResidentCardIDs.Remove(card.ID));
            }

            return board.Set(boardPosition.Row, boardPosition.Column, boardCell);
        }

        /// <summary>
        /// Bounds are checked here so callers can pass deltas that step off the grid. For example,
        /// row 0 with rowDelta -1 gives row -1, which is skipped.
        /// </summary>
        private GameState IncrementAdjacentLocationCard(GameState state, BoardPos boardPos, int rowDelta, int colDelta)
        {
            // Calculate the position of the adjacent location card
            BoardPos adjacentPos = new BoardPos(boardPos.Row + rowDelta, boardPos.Column + colDelta);

            // Check if there is a Location card in the adjacent position
            if (adjacentPos.Row >= 0 && adjacentPos.Column >= 0 &&
                adjacentPos.Row < state.Board.Rows && adjacentPos.Column < state.Board.Columns)
            {
                // Look up the Location card at the adjacent position
                Card adjacentLocationCard = BoardService.GetLocationCard(state, adjacentPos);
                if (adjacentLocationCard is not null)
                {
                    // Increment the version of the Location card
                    adjacentLocationCard = adjacentLocationCard.IncrementVersion();
                    // IncrementVersion's result only takes effect once it is written back through
                    // Update.
                    state = CardService.Update(state, adjacentLocationCard);
                }
            }
            return state;
        }

        #endregion
    }
}
