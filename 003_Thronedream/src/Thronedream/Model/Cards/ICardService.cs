using System.Collections.Immutable;
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Cards;

/// <summary>
/// Most methods return a new GameState with the card. Callers must keep both, because a card taken
/// from the old state may be stale.
/// </summary>
public interface ICardService
{
    /// <summary>Ensures that the card has an identifier; returns the full card.</summary>
    (GameState, Card) EnsureCardHasIdentifier(GameState state, Card card);

    /// <summary>Returns the card in the game state that matches the card ID.</summary>
    Card GetCard(GameState state, int cardID);
    
    /// <summary>Updates a card in the game state with the supplied value.</summary>
    GameState Update(GameState state, Card card); 
    
    /// <summary>Retrieves the current version of the card from the game state.</summary>
    (GameState, Card) GetUpdated(GameState state, Card card);
    
    /// <summary>Exerts a card by updating it and triggering any relevant effects.</summary>
    (GameState, Card) ExertCard(GameState state, Card card);
    
    /// <summary>Unexerts all the cards supplied.</summary>
    (GameState, ImmutableArray<Card>) UnexertCards(GameState state, IReadOnlyList<Card> cards);
}
