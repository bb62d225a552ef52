/*
 * Exposes the current GameState for reading only, with no way to replace it.
 */
using Telmetra.Thronedream.Model;

namespace Telmetra.Thronedream.Main.Controller
{
    internal interface IGameStateReadOnlyContainer
    {
        GameState GameState { get; }
    }
}
