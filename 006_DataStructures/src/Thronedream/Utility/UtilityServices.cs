using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Utility.ConsoleStats;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Utility;

public static class UtilityServices
{
    /// <summary>
    /// Registers the JSON service, each console variable class (as the instance <see cref="IConsoleVariables"/> holds, so a
    /// value set by name reaches it) and each console stat class (also as <see cref="IConsoleStat"/>).
    /// The caller registers <see cref="IConfiguration"/> and <see cref="IConsoleVariables"/>.
    /// </summary>
    public static void RegisterServices(IServiceCollection services)
    {
        services.AddSingleton<IJsonService, JsonService>();

        var assembly = typeof(UtilityServices).Assembly;
        foreach (var type in ConsoleVariables.ConsoleVariables.FindTypes(assembly))
            services.AddSingleton(type, sp => sp.GetRequiredService<IConsoleVariables>().GetVar(type));

        foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IConsoleStat).IsAssignableFrom(t)))
        {
            services.AddSingleton(type);
            services.AddSingleton(sp => (IConsoleStat)sp.GetRequiredService(type));
        }
    }
}
