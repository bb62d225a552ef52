using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Thronedream.Tests;

// The model's services as MainHelper joins them, with the user data in a folder of the test's own.
internal static class ModelProvider
{
    public static IServiceProvider Build(string userDataFolder)
    {
        var services = new ServiceCollection();
        UtilityServices.RegisterServices(services);
        ModelServices.RegisterServices(services);
        services.AddSingleton(new JsonFileConfiguration("appsettings.json") as IConfiguration);
        services.AddSingleton<IConsoleVariables, ConsoleVariables>();
        services.AddSingleton<IUserDataParameters>(new TestUserData(userDataFolder));
        services.AddSingleton<IGenerationConfigurationStore, TestGenerationConfig>();
        return services.BuildServiceProvider();
    }

    public static string NewFolder() => Directory.CreateTempSubdirectory("thronedream-").FullName;

    private class TestUserData(string folder) : IUserDataParameters
    {
        public string UserDataFolder => folder;
        public string CacheFolder => Path.Combine(folder, "Cache");
        public string APICacheDBFilePath => Path.Combine(CacheFolder, "APICache.db");
        public string ImageCacheFolder => Path.Combine(CacheFolder, "Images");
        public string SavesFolder => Path.Combine(folder, "Saves");
        public string GetImageFilePath(string imageFilename) => Path.Combine(ImageCacheFolder, imageFilename);
    }

    private class TestGenerationConfig : IGenerationConfigurationStore
    {
        public event Action<GenerationConfig> GenerationConfigurationUpdated;
        public GenerationConfig GenerationConfig { get; private set; } = new(WriterSuite.Medium, ArtistSuite.Medium);
        public void UpdateGenerationConfig(GenerationConfig newConfig)
        {
            GenerationConfig = newConfig;
            GenerationConfigurationUpdated?.Invoke(newConfig);
        }
    }
}
