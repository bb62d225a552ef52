/*
 * Decides whether, and where, a card can be played, and carries out the play. It also picks a card
 * from the draft, discards a random hand card and finds the strongest neighbouring location.
 * CanPlayCard checks zone, cost, mandatory targets and dependencies. CanPlayCardAtPosition adds
 * per-cell board rules, and GetPlayablePositions and CanPlayCardAt combine both with the zone
 * changing service's own move checks. PlayCard repeats those checks, then pays the cost, moves the
 * card, removes dependent hand cards, records history and story, runs on-play effects and exerts
 * player units and characters. Every public method returns an updated GameState that the caller
 * must keep.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.History;
using Telmetra.Thronedream.Model.Cards.Effects;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Locations.Effects;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.Story;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using AccessDirection = Telmetra.Thronedream.Core.AccessDirectionFlags;

namespace Telmetra.Thronedream.Model.Cards
{
    internal class PlayService : IPlayService
    {
        /// <summary>
        /// Handed to effects for target checks and on-play handling, so those effects can resolve
        /// services themselves.
        /// </summary>
        private readonly IServiceProvider ServiceProvider;
        private readonly ICardService CardService;
        private readonly IEffectService EffectService;
        private readonly IBoardService BoardService;
        private readonly IZoneChangingService ZoneChangingService;
        private readonly IResourceService ResourceService;
        private readonly ILocationPillagedDeterminer LocationPillagedDeterminer;

        public PlayService(
            IServiceProvider serviceProvider,
            ICardService cardService,
            IEffectService effectService,
            IBoardService boardService,
            IZoneChangingService zoneChangingService,
            IResourceService resourceService,
            ILocationPillagedDeterminer locationPillagedDeterminer)
        {
            this.ServiceProvider = serviceProvider;
            this.CardService = cardService;
            this.EffectService = effectService;
            this.BoardService = boardService;
            this.ZoneChangingService = zoneChangingService;
            this.ResourceService = resourceService;
            this.LocationPillagedDeterminer = locationPillagedDeterminer;
        }

        public (GameState state, Card pickedCard) PickCard(GameState state, int draftIdx, string newName)
        {
            // An out-of-range draftIdx throws from the list indexer before the membership check is
            // reached.
            var card = state.DraftedCards[draftIdx];
            if (!state.DraftedCards.Contains(card))
            {
                throw new ArgumentException("The given card is not in the list of drafted cards.");
            }

            // A rename only happens for a non-empty name that differs from the current one. In
            // that case every effect implementing IEffectThatNeedsAdditionalEnrichment is replaced
            // by a copy whose enrichment is cleared, and all other effects are kept as they are.
            if (!string.IsNullOrEmpty(newName) && newName != card.Name)
            {
                card = card.WithName(newName);
                var effects = new List<IEffect>();
                foreach (var effect in card.Effects)
                {
                    if (effect is IEffectThatNeedsAdditionalEnrichment effectWithAdditionalEnrichment)
                    {
                        var effectWithAdditionalEnrichmentRemoved = effectWithAdditionalEnrichment.WithAdditionalEnrichment(null);
                        effects.Add(effectWithAdditionalEnrichmentRemoved);
                    }
                    else
                    {
                        effects.Add(effect);
                    }
                }
                card = card.WithEffects(effects.ToImmutableArray());
            }

            (state, card) = this.ZoneChangingService.MoveCardToHand(state, card);
            // Picking one card empties the whole draft whatever index was chosen, so this method
            // keeps none of the other drafted cards.
            state = state.WithDraftedCards(ImmutableList<Card>.Empty);

            return (state, card);
        }

        /// <summary>
        /// Check if the given card can be played.
        /// </summary>
        /// <param name="state">The game state.</param>
        /// <param name="card">The card to check if it can be played.</param>
        /// <returns>The validity explanation.</returns>
        public ValidityExplanation CanPlayCard(GameState state, Card card)
        {
            // Ownership selects the required source zone. A player card must be in hand and its
            // cost payable, and any other card must be in the current-news zone. Either failure is
            // InvalidObvious, which carries no reason string.
            if (card.IsOwnedByPlayer)
            {
                if (card.Zone != CardZone.Hand || !this.ResourceService.CanPayCost(state, card.Cost))
                {
                    return ValidityExplanation.InvalidObvious;
                }
            }
            else
            {
                if (card.Zone != CardZone.CurrNews)
                {
                    return ValidityExplanation.InvalidObvious;
                }
            }

            // Only Action cards check mandatory targets here. The first such effect that reports
            // no targets makes the card unplayable with an explained reason.
            if (card.CardType == CardType.Action)
            {
                for (int i = 0; i < card.Effects.Length; i++)
                {
                    if (card.Effects[i] is IMandatoryTargetOnPlayEffect mandatoryTargetOnPlayEffect)
                    {
                        if (!mandatoryTargetOnPlayEffect.HasTargets(state, card, this.ServiceProvider))
                        {
                            return new ValidityExplanation(Validity.InvalidExplained, "No valid targets");
                        }
                    }
                }
            }

            // A negative DependencyID means the card depends on nothing. For a local-condition
            // dependency, the test applies to the location under it; for a location dependency, it
            // applies to that card itself. The test fails when the location is missing, or when it
            // has an enemy source and is pillaged. The message then says either that the player
            // does not control it or that it is pillaged.
            if (card.DependencyID >= 0)
            {
                var dependency = this.CardService.GetCard(state, card.DependencyID);
                if (dependency.CardType == CardType.LocalCondition)
                {
                    var dependencyLocation = this.BoardService.GetLocationCard(state, dependency.BoardPosition);
                    if (dependencyLocation == null || (dependencyLocation.CardSource == CardSource.Enemy && this.LocationPillagedDeterminer.IsLocationPillaged(dependencyLocation)))
                    {
                        if (dependencyLocation == null)
                        {
                            return ValidityExplanation.InvalidObvious;
                        }
                        if (!dependencyLocation.IsOwnedByPlayer)
                        {
                            return new ValidityExplanation(Validity.InvalidExplained, $"{dependencyLocation.Name} is not under player control");
                        }
                        else
                        {
                            return new ValidityExplanation(Validity.InvalidExplained, $"{dependencyLocation.Name} is pillaged");
                        }
                    }
                }
                else if (dependency.CardType == CardType.Location && dependency.CardSource == CardSource.Enemy && this.LocationPillagedDeterminer.IsLocationPillaged(dependency))
                {
                    if (!dependency.IsOwnedByPlayer)
                    {
                        return new ValidityExplanation(Validity.InvalidExplained, $"{dependency.Name} is not under player control");
                    }
                    else
                    {
                        return new ValidityExplanation(Validity.InvalidExplained, $"{dependency.Name} is pillaged");
                    }
                }
            }

            return ValidityExplanation.Valid;
        }

        /// <summary>
        /// Whether or not the card is placed somewhere on the board after being played.
        /// </summary>
        /// <param name="card">The card that may or may not be positioned on play.</param>
        /// <returns>Whether or not the given card is positioned on play.</returns>
        public bool IsCardPositionedOnPlay(Card card)
        {
            // Action cards go out of play and global conditions go to active conditions, so every
            // other card type needs a board position.
            return card.CardType != CardType.Action && card.CardType != CardType.GlobalCondition;
        }

        /// <summary>
        /// Whether or not the card is removed from play after being played.
        /// </summary>
        /// <param name="card">The card that may or may not be removed from play after being played.</param>
        /// <returns>Whether or not the card is removed from play after being played.</returns>
        public bool IsCardMovedOutOfPlayOnPlay(Card card)
        {
            return card.CardType == CardType.Action;
        }

        /// <summary>
        /// Get the possible positions where the card can be played.
        /// </summary>
        /// <param name="state">The game state.</param>
        /// <param name="card">The card to play.</param>
        /// <returns>The absolute board positions that the card can be played at.</returns>
        public ImmutableArray<(BoardPos position, ValidityExplanation validity)> GetPlayablePositions(GameState state, Card card)
        {
            // Cards that fail the general checks, are not placed on the board, or cannot move to
            // the board at all yield an empty array without any cell being scanned.
            if (!this.CanPlayCard(state, card) || !this.IsCardPositionedOnPlay(card) || !this.ZoneChangingService.CanMoveCardToBoard(state, card))
            {
                return ImmutableArray<(BoardPos position, ValidityExplanation validity)>.Empty;
            }

            var board = state.Board;
            var possiblePositions = new List<(BoardPos, ValidityExplanation)>();
            // Scans every cell: a 3-row by 4-column board gives 12 candidates. Cells where the
            // zone service forbids the move, or the rules return InvalidObvious, are dropped.
            // InvalidExplained cells are kept with their reason, so callers get both playable
            // cells and explained refusals.
            for (int r = 0; r < board.Rows; r++)
            {
                for (int c = 0; c < board.Columns; c++)
                {
                    var boardPos = new BoardPos(r, c);
                    if (this.ZoneChangingService.CanMoveCardToBoardAtPosition(state, card, boardPos))
                    {
                        var validity = this.CanPlayCardAtPosition(state, card, boardPos);
                        if (validity.Validity != Validity.InvalidObvious)
                        {
                            possiblePositions.Add((boardPos, validity));
                        }
                    }
                }
            }
            return possiblePositions.ToImmutableArray();
        }

        /// <summary>
        /// Whether or not the given card can be played at the given board position.
        /// </summary>
        /// <param name="state">The game state.</param>
        /// <param name="card">The card that may be playable.</param>
        /// <param name="position">The position the card may be played at.</param>
        /// <returns>Whether or not the given card can be played at the given board position.</returns>
        public bool CanPlayCardAt(GameState state, Card card, BoardPos position)
        {
            // The && chain short-circuits, so CanPlayCardAtPosition, which throws for cards not
            // positioned on play, is reached only after IsCardPositionedOnPlay returns true.
            return this.CanPlayCard(state, card) &&
                this.IsCardPositionedOnPlay(card) &&
                this.ZoneChangingService.CanMoveCardToBoardAtPosition(state, card, position) &&
                this.CanPlayCardAtPosition(state, card, position);
        }

        /// <summary>
        /// Play the given card at the given position.  
        /// </summary>
        /// <param name="state">The game state.</param>
        /// <param name="card">The card to play.</param>
        /// <param name="position">The position to play the card at.  Must be a valid board position.  No impact when not obvious where to position the given card.</param>
        /// <param name="smallEvent">The small event that the card is being played under.</param>
        public (GameState state, Card card) PlayCard(GameState state, Card card, BoardPos? position, SmallEvent smallEvent)
        {
            // Both validations run before anything is changed, so a rejected play throws and
            // leaves the state unaltered. For a positioned card, a null position throws at
            // position!.Value.
            if (!this.CanPlayCard(state, card))
            {
                throw new InvalidOperationException("The card cannot be played.");
            }

            if (this.IsCardPositionedOnPlay(card) && !this.CanPlayCardAt(state, card, position!.Value))
            {
                throw new InvalidOperationException("The card cannot be played at the specified position.");
            }

            // The cost is paid before the card moves and before any on-play effect runs.
            state = this.ResourceService.PayCost(state, card.Cost);

            // The destination follows the card type: the board for positioned cards, out of play
            // for actions, and active conditions for the remaining type, global conditions.
            if (this.IsCardPositionedOnPlay(card))
            {
                (state, card) = this.ZoneChangingService.MoveCardToBoardAtPosition(state, card, position!.Value);
            }
            else if (card.CardType == CardType.Action)
            {
                (state, card) = this.ZoneChangingService.MoveCardToOutOfPlay(state, card, cardWasPlayed: true);
            }
            else
            {
                (state, card) = this.ZoneChangingService.MoveCardToActiveConditions(state, card);
            }

            // Every hand card whose DependencyID equals the played card's ID is moved out of play
            // as not played, but only where the zone service allows that move.
            var handCardIDs = state.Hand;
            for (int i = 0; i < handCardIDs.Count; i++)
            {
                var handCardID = handCardIDs[i];
                var handCard = this.CardService.GetCard(state, handCardID);
                if (handCard.DependencyID == card.ID)
                {
                    if (this.ZoneChangingService.CanMoveCardToOutOfPlay(state, handCard))
                    {
                        state = this.ZoneChangingService.MoveCardToOutOfPlay(state, handCard, cardWasPlayed: false).State;
                    }
                }
            }

            // Every play is recorded except a location the player does not own. The record is
            // added before on-play effects run, so it precedes anything those effects add.
            if (card.CardType != CardType.Location || card.IsOwnedByPlayer)
            {
                state = this.AddCardPlayedHistoricalElement(state, card, position, smallEvent);
            }

            // After each effect, state and card are reassigned from the state the effect returned,
            // so the next effect and the final result work with the card as changed so far.
            foreach (var playEffect in this.EffectService.GetEffects<IOnPlayEffect>(state, card, ignoreLocationPillagedCheck: true))
            {
                (state, card) = this.CardService.GetUpdated(playEffect.OnPlay(state, card, this.ServiceProvider), card);
            }

            // Player-owned characters and units finish their play exerted; other types and
            // non-player cards are left as they are.
            if (card.IsOwnedByPlayer)
            {
                if (card.CardType == CardType.Character || card.CardType == CardType.Unit)
                {
                    (state, card) = this.CardService.ExertCard(state, card);
                }
            }

            return (state, card);
        }

        public (GameState state, Card discardedCard) DiscardRandomCard(GameState state)
        {
            // With an empty hand, the state is returned unchanged together with a null card.
            if (state.Hand.Count == 0)
            {
                return (state, null)!;
            }
            var random = state.Random;
            var options = state.Hand.ToList();
            Card? discardCard = null;
            // Each pass draws an index among the remaining options. A card carrying
            // CannotBeDiscardedEffect is removed from the pool, and the draw repeats. Example:
            // with hand [4, 8, 9], drawing index 1 hits protected card 8, the pool becomes [4, 9],
            // and the next draw picks from two. If every card is protected, the loop ends with no
            // discard.
            while (discardCard == null && options.Count > 0)
            {
                var idx = random.Next(options.Count, out random);
                var id = options[idx];
                var card = this.CardService.GetCard(state, id);
                if (this.EffectService.GetEffect<CannotBeDiscardedEffect>(state, card, false) == null)
                {
                    discardCard = card;
                    // The advanced random is stored only together with the discard, so the draws
                    // spent on protected cards are kept as well.
                    state = state.WithRandom(random);
                    state = this.ZoneChangingService.MoveCardToOutOfPlay(state, card, cardWasPlayed: false).State;
                }
                else
                {
                    options.RemoveAt(idx);
                }
            }

            // When nothing could be discarded, the advanced random is still saved, so the same
            // draws are not repeated, and a null card is returned.
            if (discardCard == null)
            {
                state = state.WithRandom(random);
            }

            return (state, discardCard)!;
        }

        public Card? GetMostValuableLocationNextTo(GameState state, BoardPos position)
        {
            // Neighbours are checked in the order above, right, below, left, and cells off the
            // board are skipped; the given cell itself is not considered. Only a strictly greater
            // Strength replaces the current pick, so ties go to the earlier neighbour. Example:
            // above 2, right 5, below 5, left empty gives the right neighbour. The result is null
            // when no neighbour holds a location.
            Card? location = position.Row > 0 ? this.BoardService.GetLocationCard(state, new BoardPos(position.Row - 1, position.Column)) : null;
            Card? locationOnTheRight = position.Column < state.Board.Columns - 1 ? this.BoardService.GetLocationCard(state, new BoardPos(position.Row, position.Column + 1)) : null;
            if (location == null || (locationOnTheRight != null && locationOnTheRight.Strength > location.Strength))
            {
                location = locationOnTheRight;
            }
            Card? locationBelow = position.Row < state.Board.Rows - 1 ? this.BoardService.GetLocationCard(state, new BoardPos(position.Row + 1, position.Column)) : null;
            if (location == null || (locationBelow != null && locationBelow.Strength > location.Strength))
            {
                location = locationBelow;
            }
            Card? locationOnTheLeft = position.Column > 0 ? this.BoardService.GetLocationCard(state, new BoardPos(position.Row, position.Column - 1)) : null;
            if (location == null || (locationOnTheLeft != null && locationOnTheLeft.Strength > location.Strength))
            {
                location = locationOnTheLeft;
            }

            return location;
        }

        /// <summary>
        /// Applies per-cell rules and returns Valid, InvalidExplained with a reason, or
        /// InvalidObvious. It throws for cards not positioned on play, which is why the public
        /// callers test positioning first.
        /// </summary>
        private ValidityExplanation CanPlayCardAtPosition(GameState state, Card card, BoardPos boardPosition)
        {
            if (!this.IsCardPositionedOnPlay(card))
            {
                throw new InvalidOperationException("The given card is not positioned on play.");
            }

            var locationCard = this.BoardService.GetLocationCard(state, boardPosition);

            if (card.IsOwnedByPlayer)
            {
                // A player card with MustBePlayedOnCardEffect may only go on the cell whose
                // location card ID equals the effect's SpecificCardID. Only the first such effect
                // is consulted.
                var mustBePlayedOnCardEffect = card.Effects
                             .OfType<MustBePlayedOnCardEffect>()
                             .FirstOrDefault();
                if (mustBePlayedOnCardEffect != null)
                {
                    if (locationCard == null || mustBePlayedOnCardEffect.SpecificCardID != locationCard.ID)
                    {
                        return ValidityExplanation.InvalidObvious;
                    }
                }
            }

            // A new location may only go on a cell without a location, and cells already holding a
            // location fall through to InvalidObvious at the end. A cell with any non-player unit
            // resident is refused.
            if (card.CardType == CardType.Location)
            {
                if (locationCard == null)
                {
                    ImmutableArray<Card> residentCards = this.BoardService.GetResidentCards(state, boardPosition);
                    for (int i = 0; i < residentCards.Length; i++)
                    {
                        if (residentCards[i].CardType == CardType.Unit && !residentCards[i].IsOwnedByPlayer)
                        {
                            return ValidityExplanation.InvalidObvious;
                        }
                    }
                    var locationCardAbove = boardPosition.Row > 0 ? this.BoardService.GetLocationCard(state, new BoardPos(boardPosition.Row - 1, boardPosition.Column)) : null;
                    var locationCardOnTheRight = boardPosition.Column < state.Board.Columns - 1 ? this.BoardService.GetLocationCard(state, new BoardPos(boardPosition.Row, boardPosition.Column + 1)) : null;
                    var locationCardBelow = boardPosition.Row < state.Board.Rows - 1 ? this.BoardService.GetLocationCard(state, new BoardPos(boardPosition.Row + 1, boardPosition.Column)) : null;
                    var locationCardOnTheLeft = boardPosition.Column > 0 ? this.BoardService.GetLocationCard(state, new BoardPos(boardPosition.Row, boardPosition.Column - 1)) : null;
                    // Access needs a player-owned neighbour and matching flags on both sides. From
                    // above, the new card needs NorthSouth and the card above needs SouthNorth;
                    // the right, below and left cases pair their flags the same way. Example:
                    // placing at row 2, column 1 next to a player location at row 1, column 1
                    // requires NorthSouth on the new card and SouthNorth on that location.
                    var moveAccessFromAbove = locationCardAbove != null && locationCardAbove.IsOwnedByPlayer && card.AccessDirection.HasFlag(AccessDirection.NorthSouth) && locationCardAbove.AccessDirection.HasFlag(AccessDirection.SouthNorth);
                    var moveAccessFromRight = locationCardOnTheRight != null && locationCardOnTheRight.IsOwnedByPlayer && card.AccessDirection.HasFlag(AccessDirection.EastWest) && locationCardOnTheRight.AccessDirection.HasFlag(AccessDirection.WestEast);
                    var moveAccessFromBelow = locationCardBelow != null && locationCardBelow.IsOwnedByPlayer && card.AccessDirection.HasFlag(AccessDirection.SouthNorth) && locationCardBelow.AccessDirection.HasFlag(AccessDirection.NorthSouth);
                    var moveAccessFromLeft = locationCardOnTheLeft != null && locationCardOnTheLeft.IsOwnedByPlayer && card.AccessDirection.HasFlag(AccessDirection.WestEast) && locationCardOnTheLeft.AccessDirection.HasFlag(AccessDirection.EastWest);
                    if (!moveAccessFromAbove && !moveAccessFromRight && !moveAccessFromBelow && !moveAccessFromLeft)
                    {
                        return ValidityExplanation.InvalidObvious;
                    }

                    // Access alone is not enough: at least one accessible neighbour must have an
                    // entry point or a player character, otherwise the cell is refused with an
                    // explained reason.
                    if ((locationCardAbove == null || !moveAccessFromAbove || !this.DoesLocationHaveCharacterOrEntryPoint(state, locationCardAbove)) &&
                        (locationCardOnTheRight == null || !moveAccessFromRight || !this.DoesLocationHaveCharacterOrEntryPoint(state, locationCardOnTheRight)) &&
                        (locationCardBelow == null || !moveAccessFromBelow || !this.DoesLocationHaveCharacterOrEntryPoint(state, locationCardBelow)) &&
                        (locationCardOnTheLeft == null || !moveAccessFromLeft || !this.DoesLocationHaveCharacterOrEntryPoint(state, locationCardOnTheLeft)))
                    {
                        return new ValidityExplanation(Validity.InvalidExplained, "Not linked to throne or player location that has a character");
                    }

                    if (moveAccessFromAbove || moveAccessFromRight || moveAccessFromBelow || moveAccessFromLeft)
                    {
                        return ValidityExplanation.Valid;
                    }
                }
            }
            else if (card.CardType == CardType.Unit || card.CardType == CardType.Character)
            {
                // A player unit or character needs a location on the cell that the player owns and
                // that has an entry point or a player character. On an enemy location, the refusal
                // is explained only when that location already has an entry point or player
                // character; otherwise it is obvious.
                if (card.IsOwnedByPlayer)
                {
                    if (locationCard == null)
                    {
                        return ValidityExplanation.InvalidObvious;
                    }
                    if (!locationCard.IsOwnedByPlayer)
                    {
                        if (this.DoesLocationHaveCharacterOrEntryPoint(state, locationCard))
                        {
                            return new ValidityExplanation(Validity.InvalidExplained, $"{locationCard.Name} not under your control");
                        }
                        return ValidityExplanation.InvalidObvious;
                    }
                    if (!this.DoesLocationHaveCharacterOrEntryPoint(state, locationCard))
                    {
                        return new ValidityExplanation(Validity.InvalidExplained, $"Need a character here to play {card.CardType.ToString().ToLowerInvariant()}s here");
                    }
                }

                // For characters, a cell whose resident units are all non-player is refused with a
                // reason. One player-owned unit among them lifts the refusal. This check applies
                // to both player and non-player characters.
                if (card.CardType == CardType.Character)
                {
                    var residentCards = this.BoardService.GetResidentCards(state, boardPosition);
                    bool hasEnemy = false;
                    bool hasFriendlyCharacter = false;
                    for (int i = 0; i < residentCards.Length; i++)
                    {
                        if (residentCards[i].CardType == CardType.Unit)
                        {
                            if (residentCards[i].IsOwnedByPlayer)
                            {
                                hasFriendlyCharacter = true;
                            }
                            else
                            {
                                hasEnemy = true;
                            }
                        }
                    }
                    if (hasEnemy && !hasFriendlyCharacter)
                    {
                        return new ValidityExplanation(Validity.InvalidExplained, $"{(locationCard == null ? "This position" : locationCard.Name)} is occupied and there are no friendly units");
                    }
                }

                return ValidityExplanation.Valid;
            }
            else if (card.CardType == CardType.LocalCondition)
            {
                // A local condition needs a location on the cell. A player's condition needs a
                // player-owned location, while other conditions accept any location.
                if (locationCard != null && (locationCard.IsOwnedByPlayer || !card.IsOwnedByPlayer))
                {
                    return ValidityExplanation.Valid;
                }
            }

            return ValidityExplanation.InvalidObvious;
        }

        /// <summary>
        /// Returns true when the location has an EntryPointEffect or a resident player-owned
        /// Character; resident units do not count.
        /// </summary>
        private bool DoesLocationHaveCharacterOrEntryPoint(GameState state, Card location)
        {
            var entryPointEffect = this.EffectService.GetEffect<EntryPointEffect>(state, location, false);
            if (entryPointEffect != null)
            {
                return true;
            }

            var residentCards = this.BoardService.GetResidentCards(state, location.BoardPosition);
            for (int i = 0; i < residentCards.Length; i++)
            {
                if (residentCards[i].CardType == CardType.Character && residentCards[i].IsOwnedByPlayer)
                {
                    return true;
                }
            }
            return false;
        }

        private GameState AddCardPlayedHistoricalElement(GameState state, Card card, BoardPos? position, SmallEvent smallEvent)
        {
            Card? location = null;
            // The linked location depends on type. Local conditions and player units use the
            // location on their own cell. Enemy units and locations use the strongest neighbouring
            // location. All other types record none. These types are positioned on play, so
            // position holds a value here.
            if (card.CardType == CardType.LocalCondition)
            {
                location = this.BoardService.GetLocationCard(state, position!.Value);
            }
            else if (card.CardType == CardType.Unit)
            {
                if (card.IsOwnedByPlayer)
                {
                    location = this.BoardService.GetLocationCard(state, position!.Value);
                }
                else
                {
                    location = this.GetMostValuableLocationNextTo(state, position!.Value);
                }
            }
            else if (card.CardType == CardType.Location)
            {
                location = this.GetMostValuableLocationNextTo(state, position!.Value);
            }

            // Consecutive plays of cards with the same name are merged. If the last history
            // element is a card play whose card shares this name, it is replaced by one with the
            // new card ID and turn, plus the location appended. Example: playing two cards with
            // the same name in a row, onto locations 7 and 9, leaves one element whose
            // OtherCardIDs are [7, 9].
            var lastHistoryItem = state.History.Count > 0 ? state.History[state.History.Count - 1] as CardPlayedHistoricalElement : null;
            var lastHistoryCard = lastHistoryItem != null ? this.CardService.GetCard(state, lastHistoryItem.CardID) : null;
            if (lastHistoryCard != null && lastHistoryCard.Name == card.Name)
            {
                var otherCardIDs = location == null ? lastHistoryItem!.OtherCardIDs : lastHistoryItem!.OtherCardIDs.Add(location.ID);
                var updatedHistoryElement = new CardPlayedHistoricalElement(state.NumTurn, card.ID, otherCardIDs);
                state = state.WithHistory(state.History.SetItem(state.History.Count - 1, updatedHistoryElement));
            }
            else
            {
                var otherCardIDs = location == null ? ImmutableArray<int>.Empty : ImmutableArray.Create(location.ID);
                state = state.WithHistory(state.History.Add(new CardPlayedHistoricalElement(state.NumTurn, card.ID, otherCardIDs)));
            }

            // Player cards always add a story element, with -1 standing for no location.
            if (card.IsOwnedByPlayer)
            {
                state = state.WithStory(state.Story.Add(new CardPlayedStoryElement(card.ID, location == null ? -1 : location.ID, state.NumTurn)));
            }
            else
            {
                // Enemy cards add a threat story element only if no existing threat element refers
                // to a card with the same name, so each name is recorded once. Story character
                // indices come from a name search in StoryCharacters and are -1 when no name
                // matches.
                var foundThreatElement = state.Story.Any(e => e is ThreatStoryElement threatElement && this.CardService.GetCard(state, threatElement.CardID).Name == card.Name);
                if (!foundThreatElement)
                {
                    state = state.WithStory(
                        state.Story.Add(new ThreatStoryElement(
                            card.ID,
                            state.NumTurn, 
                            smallEvent == null ? ImmutableArray<int>.Empty : smallEvent.Characters.Select(c => c as Card).Where(c => c != null).Select(c => c!.ID).ToImmutableArray(),
                            // important to not have the story character index be the index in the small event character array, since it isn't guaranteed to be the index in the story character array
                            smallEvent == null ? ImmutableArray<int>.Empty : smallEvent.Characters.Select(c => c as Telmetra.Thronedream.Model.Characters.StoryCharacter).Where(c => c != null).Select(c => state.StoryCharacters.FindIndex(sc => sc.Name == c!.Name)).ToImmutableArray())));
                }
            }

            return state;
        }
    }
}
