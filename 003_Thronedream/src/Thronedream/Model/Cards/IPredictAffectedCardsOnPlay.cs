using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Cards;

/// <summary>Indicates an effect that predicts the cards it affects on play.</summary>
internal interface IPredictAffectedCardsOnPlay : IOnPlayEffect
{
    /// <summary>
    /// Reports which cards the on-play effect would affect, without playing it.
    /// </summary>
    ImmutableArray<Card> PredictAffectedCardsOnPlay(GameState state, Card card, IServiceProvider serviceProvider);
}
