/*
 * Holds the current GameState behind a settable property and exposes it through
 * IGameStateReadOnlyContainer.
 */
using Telmetra.Thronedream.Model;

namespace Telmetra.Thronedream.Main.Controller
{
    internal class GameStateContainer : IGameStateReadOnlyContainer
    {
        public GameState GameState { get; set; }
    }
}
