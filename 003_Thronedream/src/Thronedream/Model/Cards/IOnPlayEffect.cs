using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Cards;

/// <summary>An effect that triggers when the card is played.</summary>
internal interface IOnPlayEffect : IEffect
{
    /// <summary>
    /// Applies the effect as the card is played and returns the resulting state.
    /// </summary>
    GameState OnPlay(GameState state, Card card, IServiceProvider serviceProvider);
}
