/*
 * Lists saved games and remembers the most recent save path. It also builds, sanitizes and deletes
 * save file names, and finds the next unused name for a given base name.
 */
using System.Collections.Generic;

namespace Telmetra.Thronedream.Main
{
    internal interface ISavedGameStore
    {
        string CachedMostRecentSaveFilePath { get; }

        /// <summary>
        /// Each entry pairs a save file path with its timestamp, kept as text.
        /// </summary>
        IReadOnlyList<(string FilePath, string SaveTimestamp)> GetSavedGames();
        string GetSaveFilePath(string filename);
        void DeleteSaveFile(string filename);
        string GetNextAvailableFilename(string baseFilename);
        string SanitizeFileName(string filename);
    }
}
