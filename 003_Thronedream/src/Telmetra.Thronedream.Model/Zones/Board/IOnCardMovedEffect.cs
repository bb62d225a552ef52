using System;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Zones.Board
{
    /// <summary>An effect that triggers when its card, or another card at the same position, is moved on the board.</summary>
    public interface IOnCardMovedEffect : IEffect
    {
        (GameState state, Card card, IOnCardMovedEffect effect) OnCardMoved(GameState state, Card card, BoardPos prevPosition, IServiceProvider serviceProvider);

        (GameState state, Card card, Card otherCard, IOnCardMovedEffect effect) OnOtherCardMoved(GameState state, Card card, Card otherCard, BoardPos prevPosition, IServiceProvider serviceProvider);
    }
}
