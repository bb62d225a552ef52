namespace Telmetra.Thronedream.Model;

/// <summary>Provides locations to use in the local file system.</summary>
public interface IUserDataParameters
{
    /// <summary>Folder where the user data is stored between sessions.</summary>
    string UserDataFolder { get; }
    
    /// <summary>Folder for cached data that is preserved between sessions.</summary>
    string CacheFolder { get; }

    string APICacheDBFilePath { get; }
    string ImageCacheFolder { get; }
    string SavesFolder { get; }

    /// <summary>
    /// Maps an image file name to its full local file path.
    /// </summary>
    string GetImageFilePath(string imageFilename);
}
