/*
 * Holds the pregenerated games and lists their file paths. It can load one game from a path, and
 * it yields one string at a time while loading and resaving all of them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telmetra.Thronedream.Model;

namespace Telmetra.Thronedream.Main
{
    internal interface IPregeneratedGameStore
    {
        IReadOnlyList<GameState> PregeneratedGames { get; }

        IReadOnlyList<string> GetPregeneratedGameFilePaths();
        Task LoadPregeneratedGame(string filePath);
        IAsyncEnumerable<string> LoadAndResavePregeneratedGames();
    }
}
