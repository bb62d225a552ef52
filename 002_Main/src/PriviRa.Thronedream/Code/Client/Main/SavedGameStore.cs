/*
 * Lists, names and deletes JSON save files in the user's saves folder. Listing and the most-recent
 * lookup both order files by last write time, newest first. The most-recent path is cached, and
 * within this class only DeleteSaveFile clears that cache. A new name is sanitized and then given
 * a numeric suffix until no save with that name exists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telmetra.Thronedream.Model;
using System.Text;

namespace Telmetra.Thronedream.Main;

/// <summary>
/// An access point for saved game files.
/// </summary>
internal class SavedGameStore : ISavedGameStore
{
    private readonly IUserDataParameters UserDataParameters;

    private string? _CachedMostRecentSaveFilePath;
    public string? CachedMostRecentSaveFilePath
    {
        get
        {
            // If the folder is missing or holds no JSON files, the value stays null and the folder
            // is scanned again on the next read.
            if (_CachedMostRecentSaveFilePath is null
                && Directory.Exists(UserDataParameters.SavesFolder))
            {
                var gensSaveFilePaths = Directory.GetFiles(UserDataParameters.SavesFolder, "*.json");
                var files = gensSaveFilePaths.OrderByDescending(f => File.GetLastWriteTime(f)).ToArray();
                if (files.Length > 0)
                {
                    // Get the most recently modified file
                    _CachedMostRecentSaveFilePath = files.FirstOrDefault();
                }
            }

            return _CachedMostRecentSaveFilePath;
        }
    }

    public SavedGameStore(IUserDataParameters userDataParameters)
    {
        UserDataParameters = userDataParameters;
    }

    public IReadOnlyList<(string FilePath, string SaveTimestamp)> GetSavedGames()
    {
        // Directory.GetFiles throws if the saves folder does not exist. The FilePath element holds
        // only the name, without folder or extension, and the timestamp uses the current culture's
        // short date-and-time format.
        var gameFilePaths = Directory.GetFiles(UserDataParameters.SavesFolder, "*.json");
        return gameFilePaths
            .OrderByDescending(f => File.GetLastWriteTime(f))
            .ToArray()
            .Select(p => (Path.GetFileNameWithoutExtension(p), File.GetLastWriteTime(p).ToString("g")))
            .ToList();
    }

    public string GetSaveFilePath(string filename)
    {
        return Path.Combine(UserDataParameters.SavesFolder, filename + ".json");
    }

    /// <summary>
    /// File.Delete does not throw when the file is absent. Clearing the cache forces the next read
    /// of the most-recent path to rescan.
    /// </summary>
    public void DeleteSaveFile(string filename)
    {
        File.Delete(GetSaveFilePath(filename));
        _CachedMostRecentSaveFilePath = null;
    }

    /// <summary>
    /// For example, if "Run.json" and "Run (1).json" exist, the loop returns "Run (2)".
    /// </summary>
    public string GetNextAvailableFilename(string baseFilename)
    {
        baseFilename = SanitizeFileName(baseFilename);
        var i = 0;
        var filename = baseFilename;
        while (File.Exists(GetSaveFilePath(filename)))
        {
            filename = $"{baseFilename} ({++i})";
        }

        return filename;
    }

    /// <summary>
    /// Removes every character the platform forbids in file names, so on Windows "a:b?" becomes
    /// "ab"; null or empty input is returned unchanged.
    /// </summary>
    public string SanitizeFileName(string filename)
    {
        if (string.IsNullOrEmpty(filename))
        {
            return filename;
        }

        var invalidChars = Path.GetInvalidFileNameChars();
        var result = new StringBuilder(filename.Length);
        foreach (var c in filename)
        {
            if (!invalidChars.Contains(c))
            {
                result.Append(c);
            }
        }
        return result.ToString();
    }
}
