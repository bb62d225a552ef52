/*
 * Derives a fixed set of per-user paths for the cache, the API cache database, the image cache and
 * saves, all under one folder in the local application-data directory. It also resolves image file
 * names inside the image cache.
 */
using System;
using System.IO;

namespace Telmetra.Thronedream.Main;

internal class UserDataParameters : Model.IUserDataParameters
{
    private const string UserDataFolderName = "TelmetraGames.ThronedreamData";
    private const string CacheFolderName = "Cache";
    private const string APICacheDBFileName = "APICache.db";
    private const string ImageCacheSubFolderName = "Images";
    private const string SavesSubFolderName = "Saves";

    private readonly string LocalAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    public string UserDataFolder { get; private set; }
    public string CacheFolder { get; private set; }
    public string APICacheDBFilePath { get; private set; }
    public string ImageCacheFolder { get; private set; }
    public string SavesFolder { get; private set; }

    public UserDataParameters()
    {
        // Each path is built from an earlier one, so the cache, image and database paths all nest
        // under UserDataFolder; nothing here creates the folders.
        UserDataFolder = Path.Combine(LocalAppDataPath, UserDataFolderName);
        CacheFolder = Path.Combine(UserDataFolder, CacheFolderName);
        APICacheDBFilePath = Path.Combine(CacheFolder, APICacheDBFileName);
        ImageCacheFolder = Path.Combine(CacheFolder, ImageCacheSubFolderName);
        SavesFolder = Path.Combine(UserDataFolder, SavesSubFolderName);
    }

    public string GetImageFilePath(string imageFilename)
    {
        // Null or empty names are rejected, so the result is never the image cache folder itself.
        if (string.IsNullOrEmpty(imageFilename))
        {
            throw new ArgumentException("Image ID cannot be null or empty.", nameof(imageFilename));
        }

        return Path.Combine(ImageCacheFolder, imageFilename);
    }
}
