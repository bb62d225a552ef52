/*
 * Loads a saved game from a JSON file and returns it as a GameState, or null. It reads the save's
 * Version, defaulting to 0.5.0 when the key is absent, and rejects saves older than the minimum.
 * Saves older than the running AppSettings.Version go through GetAsLatestVersion before final
 * deserialization. A missing file, a rejected version and any exception all give null rather than
 * an exception.
 */
using Telmetra.Thronedream.Utility;
using Telmetra.Utility;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Model.Persistence
{
    internal partial class GameStateLoader : IGameStateLoader
    {
        private static readonly Logger Logger = Logger<GameStateLoader>.Instance;
        /// <summary>
        /// Saves older than this cannot be upgraded; it matches the default given to unversioned
        /// saves, so those still load.
        /// </summary>
        private static readonly Version MinimumLoadableVersion = new(0, 5, 0);

        private readonly IJsonService JsonService;
        private readonly ImmutableDictionary<Version, IVersionHandler> VersionHandlerMap;
        private readonly ImmutableArray<IVersionHandler> VersionHandlers;

        public GameStateLoader(IJsonService jsonService, IEnumerable<IVersionHandler> versionHandlers)
        {
            JsonService = jsonService;
            // ToImmutableDictionary throws ArgumentException on a repeated key, so two handlers
            // with the same SourceVersion make construction fail.
            VersionHandlerMap = versionHandlers.ToImmutableDictionary(handler => handler.SourceVersion);
            // Sorted ascending by SourceVersion, so the array lists the upgrade steps from oldest
            // to newest.
            VersionHandlers = versionHandlers.OrderBy(h => h.SourceVersion).ToImmutableArray();
        }

        public async Task<GameState> LoadAsync(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    string json = await File.ReadAllTextAsync(filePath);

                    // Saves written without a Version key are treated as 0.5.0, the oldest
                    // loadable format.
                    Version version = JsonService.ContainsKey(json, nameof(GameState.Version))
                        ? JsonService.Deserialize<Version>(json, nameof(GameState.Version))
                        : new Version(0, 5, 0);
                    if (version < MinimumLoadableVersion)
                    {
                        return null;
                    }

                    // A save already at or above the app version skips the upgrade and is
                    // deserialized as it is.
                    if (version < AppSettings.Version)
                    {
                        json = GetAsLatestVersion(json, version);
                    }

                    return JsonService.Deserialize<GameState>(json);
                }
                catch (System.Exception ex)
                {
                    Logger.Error($"Failed to load game state from file: {filePath}", ex);
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
