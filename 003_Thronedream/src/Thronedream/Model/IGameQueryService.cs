using System.Collections.Immutable;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Abilities;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model;

/// <summary>The query service provides information about a game state without changing it.</summary>
public interface IGameQueryService
{
    /// <summary>Returns whether the name supplied is valid for a character card.</summary>
    bool IsValidCharacterName(GameState state, string name);
    
    /// <summary>Returns whether a card can be played using its basic requirements.</summary>
    /// <remarks>This doesn't check additional constraints like specific card effects.</remarks>
    ValidityExplanation CanPlayCard(GameState state, Card card);
    
    /// <summary>Returns whether a card is positioned on play.</summary>
    /// <remarks>Typically, all cards but locations and points in time are positioned on play.</remarks>
    bool IsCardPositionedOnPlay(Card card);
    
    /// <summary>Returns the positions where a card could be played and whether each is valid.</summary>
    /// <remarks>Only applies to cards that are positioned on play.</remarks>
    ImmutableArray<(BoardPos, ValidityExplanation)> GetPlayablePositions(GameState state, Card card);
    
    /// <summary>Returns whether a card can be played in a particular position.</summary>
    /// <remarks>Only applies to cards that are positioned on play.</remarks>
    bool CanPlayCardAt(GameState state, Card card, BoardPos boardPosition);
    
    /// <summary>Returns the card abilities currently usable on a card.</summary>
    ImmutableArray<CardAbility> GetAbilities(GameState state, Card card);
    
    /// <summary>Returns whether the damage assigned by the player or threat can be modified.</summary>
    /// <param name="onPlayerSide">One of the sides' damage assignment can be modified.</param>
    bool CanModifyDamageDistribution(GameState state, bool onPlayerSide);
    
    /// <summary>Returns whether a card can modify the damage distribution by `damageDelta`</summary>
    bool CanModifyDamageDistribution(GameState state, Card card, int damageDelta);

    /// <summary>Returns the card that is depended on by the card.</summary>
    /// <remarks>Returns the plain card if `card` doesn't depend on another card.</remarks>
    Card GetCardDependedOn(GameState gameState, Card card);
    
    /// <summary>Returns if the card is dependent on the other card.</summary>
    bool IsCardDependentOn(Card card, Card dependsOnCard);
    
    /// <summary>Returns the cards in the player's hand that depend on the card.</summary>
    ImmutableArray<Card> GetCardsInHandDependentOn(GameState state, Card card);
}
