using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Cards;

/// <summary>Identifies cards related to the card.</summary>
public interface IRelatedCardsIdentifier
{
    /// <summary>
    /// Returns the cards related to the given card in this state.
    /// </summary>
    ImmutableArray<Card> GetCardsRelatedTo(GameState state, Card card);
}
