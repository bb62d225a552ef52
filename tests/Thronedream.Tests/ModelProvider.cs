/*
 * Builds a service provider from the game's own registrations, plus appsettings.json, console
 * variables, generation configuration and user-data parameters, so tests drive the real model
 * without the player. The static constructor points XDG_DATA_HOME and Unity's persistentDataPath
 * at one temporary folder before any provider exists. Build then creates the user-data, cache,
 * image-cache and saves folders the services write into.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Main;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Thronedream.Tests;

// The model's and view-model's services as MainHelper joins them; the user data lives in a folder of this test run.
internal static class ModelProvider
{
    /// <summary>
    /// One folder for the whole test run, shared by every provider built here and by OnlineTests,
    /// which hands it to the player as THRONEDREAM_USER_DATA.
    /// </summary>
    public static readonly string UserData = Directory.CreateTempSubdirectory("thronedream-").FullName;

    static ModelProvider()
    {
        // Set before any UserDataParameters is made: on Linux its LocalApplicationData folder
        // follows XDG_DATA_HOME, so the saves and caches land inside the temporary folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", UserData);
        UnityEngine.Application.persistentDataPath = UserData;
    }

    public static IServiceProvider Build()
    {
        var services = new ServiceCollection();
        UtilityServices.RegisterServices(services);
        ModelServices.RegisterServices(services);
        Telmetra.Thronedream.ViewModel.ViewModelServices.RegisterServices(services);
        // The path is relative, so the file is read from the test's working directory.
        services.AddSingleton(new JsonFileConfiguration("appsettings.json") as IConfiguration);
        services.AddSingleton<IConsoleVariables, ConsoleVariables>();
        services.AddSingleton<IGenerationConfigurationStore, GenerationConfigService>();
        services.AddSingleton<IUserDataParameters, UserDataParameters>();
        var provider = services.BuildServiceProvider();

        // As GameManager does at the start.
        var folders = provider.GetRequiredService<IUserDataParameters>();
        // CreateDirectory leaves an existing folder as it is, so repeated builds in one run reuse
        // the same folders.
        foreach (var folder in new[] { folders.UserDataFolder, folders.CacheFolder, folders.ImageCacheFolder, folders.SavesFolder })
            Directory.CreateDirectory(folder);
        return provider;
    }
}
