/*
 * Loads a GameState asynchronously from a file path.
 */
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Model.Persistence
{
    interface IGameStateLoader
    {
        Task<GameState> LoadAsync(string filePath);
    }
}
