using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using UnityEngine;

namespace Telmetra.Thronedream.Main;

internal class PregeneratedGameStore : IPregeneratedGameStore
{
    /// <summary>
    /// Defaults to 1. Any value other than 1 disables loading.
    /// </summary>
    [ConsoleVarAttribute("UI_LoadPregens", 1, "Determines whether pregenerated games are loaded. 1 = loaded, 0 = unloaded.")]
    private class LoadPregensConsoleVar : ConsoleVariableInt { }

    private readonly IUserDataParameters UserDataParameters;
    private readonly IGameService GameService;
    private readonly IConsoleVariables ConsoleVariables;

    public IReadOnlyList<GameState> PregeneratedGames => _PregeneratedGames;
    private readonly List<GameState> _PregeneratedGames = new();

    public PregeneratedGameStore(IUserDataParameters userDataParameters, IGameService gameService, IConsoleVariables consoleVariables)
    {
        UserDataParameters = userDataParameters;
        GameService = gameService;
        ConsoleVariables = consoleVariables;
    }

    /// <summary>
    /// Skips "_(prev).json" backups and sorts by path, so the load and resave order is stable.
    /// </summary>
    public IReadOnlyList<string> GetPregeneratedGameFilePaths()
    {
        // When you need to generate a new batch of pregenerated games, just make sure they start with newgame.
        // Don't forget to clear out the old pregenerated games prior to committing to the PregeneratedGames folder.
        return Directory.GetFiles(Path.Combine(Application.streamingAssetsPath, "PregeneratedGames"), "newgame*.json")
            .Where(f => !f.EndsWith("_(prev).json"))
            .OrderBy(f => f)
            .ToArray();
    }

    public async Task LoadPregeneratedGame(string filePath)
    {
        // When disabled, the call completes without loading anything and the list stays unchanged.
        if (ConsoleVariables.GetVar<LoadPregensConsoleVar>().Value == 1)
        {
            var gameState = await GameService.LoadAsync(filePath);
            // Entries accumulate in call order and are never removed, so loading the same path
            // twice adds it twice.
            _PregeneratedGames.Add(gameState);
        }
    }

    /// <summary>
    /// An enumerator which dynamically provides info messages (progress) as it is iterated.
    /// </summary>
    public async IAsyncEnumerable<string> LoadAndResavePregeneratedGames()
    {
        // Ignores UI_LoadPregens. Each file is overwritten in place with its image data baked.
        var gensFilenames = GetPregeneratedGameFilePaths();

        foreach (var filePath in gensFilenames)
        {
            var gameState = await GameService.LoadAsync(filePath);

            // A file that loads as null is skipped without a message. Messages begin with a
            // newline so the caller can concatenate them.
            if (gameState is not null)
            {
                yield return $"\nLoaded {filePath}";

                await GameService.Save(gameState, filePath, bakeImageData: true);

                yield return $"\nSaved {filePath}";
            }
        }

        yield return "\nDone loading and resaving pregenerated games.";
    }
}
