using System.Collections.Immutable;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Events;

namespace Telmetra.Thronedream.Model.Cards;

/// <summary>Service for playing and manipulating recently played/discarded cards.</summary>
internal interface IPlayService
{
    /// <summary>Picks a card from the card draft and places it in the player's hand in place of a planning card.</summary>
    (GameState state, Card pickedCard) PickCard(GameState state, int draftIdx, string? newName);
    
    /// <summary>Checks if a card from the player's hand is playable.</summary>
    ValidityExplanation CanPlayCard(GameState state, Card card);

    /// <summary>Indicates whether the card puts itself in play on purchase.</summary>
    /// <remarks>Basically all cards except locations and timepoints.</remarks>
    bool IsCardPositionedOnPlay(Card card);

    /// <summary>Indicates whether the card moves out of play when played.</summary>
    /// <remarks>If so, the card needs to move to the discard/dependency pile.</remarks>
    bool IsCardMovedOutOfPlayOnPlay(Card card);

    /// <summary>Get the positions in which the card can be played.</summary>
    ImmutableArray<(BoardPos position, ValidityExplanation validity)> GetPlayablePositions(GameState state, Card card);
    
    /// <summary>Checks whether a card can be played at a specific point on the board.</summary>
    bool CanPlayCardAt(GameState state, Card card, BoardPos position);

    /// <summary>Plays a card from the player's hand.</summary>
    (GameState state, Card card) PlayCard(GameState state, Card card, BoardPos? position, SmallEvent? smallEvent = null);

    /// <summary>Find the nearest neighboring location with the maximum value for another card.</summary>
    Card GetMostValuableLocationNextTo(GameState state, BoardPos position);
    
    /// <summary>Discards a random non-planning card from the player's hand.</summary>
    (GameState state, Card discardedCard) DiscardRandomCard(GameState state);
}
