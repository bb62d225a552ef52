/*
 * Upgrades a saved game's JSON by running, in list order, each version handler whose source
 * version is at or above the saved version. It then writes the running app version into every
 * state.
 */
using Telmetra.Thronedream.Model.Persistence.Handlers;
using Telmetra.Thronedream.Utility;

namespace Telmetra.Thronedream.Model.Persistence {
    internal partial class GameStateLoader {
        private string GetAsLatestVersion(string json, Version version) {
            foreach (var handler in VersionHandlers) {
                // Handlers older than the saved version are skipped: saved 1.2 skips a 1.1 handler
                // and runs a 1.2 one.
                if (handler.SourceVersion < version) {
                    continue;
                }
                Logger.Info($"Upgrading saved game from version {handler.SourceVersion} to {handler.TargetVersion}");
                json = handler.Process(json);
            }
            return HandlerHelper.ReplacePropertyInAllStates(json, nameof(GameState.Version), AppSettings.Version);
        }
    }
}
