using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Cards;

/// <summary>An effect that triggers when the card is discarded or otherwise removed from play.</summary>
/// <remarks>Effect doesn't trigger when card is returned to the hand or on death.</remarks>
internal interface IOnRemovedEffect : IEffect
{
    (GameState state, Card card) OnRemoved(GameState state, Card card, IServiceProvider serviceProvider);
}
