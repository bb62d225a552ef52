/*
 * An action with no data that ends the turn; its readable label is a fixed string that ignores the
 * state and services.
 */
using System;

namespace Telmetra.Thronedream.Model.Actions
{
    public class EndTurnAction : IGameAction
    {
        public override string ToString()
        {
            return $"{nameof(EndTurnAction)}";
        }

        public string ToString(GameState state, IServiceProvider serviceProvider)
        {
            return $"End Turn";
        }
    }
}
