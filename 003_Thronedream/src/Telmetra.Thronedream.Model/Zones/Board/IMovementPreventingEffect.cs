using System;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Zones.Board
{
    /// <summary>An effect of a card on the board that can keep cards from moving into or out of a position.</summary>
    public interface IMovementPreventingEffect : IEffect
    {
        bool CouldMoveOutOf(GameState state, Card effectCard, Card card, BoardPos boardPosition, IServiceProvider serviceProvider);

        bool CouldMoveInto(GameState state, Card effectCard, Card card, BoardPos boardPosition, IServiceProvider serviceProvider);
    }
}
