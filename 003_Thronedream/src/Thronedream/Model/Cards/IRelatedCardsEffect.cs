using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Cards;

/// <summary>An effect that makes the card related to other cards.</summary>
internal interface IRelatedCardsEffect : IEffect
{
    /// <summary>Returns a list of cards to which the card is related.</summary>
    IReadOnlyList<Card> GetRelatedCards(GameState state, Card card, IServiceProvider serviceProvider);
    
    /// <summary>Returns true if the card is related to a specified card.</summary>
    bool IsRelatedTo(GameState state, Card card, Card targetCard, IServiceProvider serviceProvider);
}
