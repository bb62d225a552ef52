/*
 * Builds the client's dependency-injection container. Each layer's own services are registered
 * first. This method then adds the configuration, console, game-state, controller, shell, menu,
 * storage and settings services, all as singletons, and builds the provider. Several registrations
 * use factories that resolve an existing singleton, so one object can be reached through more than
 * one service type.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Main.Console;
using Telmetra.Thronedream.Main.Controller;
using Telmetra.Thronedream.Main.Shell;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel;
using System.Net;
using UnityEngine;
using UnityEngine.UIElements;
using IUnityDataParameters = Telmetra.Thronedream.Main.IUnityDataParameters;
using IUserDataParameters = Telmetra.Thronedream.Model.IUserDataParameters;
using UnityDataParameters = Telmetra.Thronedream.Main.UnityDataParameters;
using UserDataParameters = Telmetra.Thronedream.Main.UserDataParameters;

namespace Telmetra.Thronedream.Main;

internal static class MainHelper
{
    private const string ConfigurationFilePath = "appsettings.json";

    public static IServiceProvider GenerateServiceProvider()
    {
        // Raises the per-host limit on concurrent connections for ServicePointManager-based HTTP
        // requests. It is set before any service is built, so every later request sees it.
        ServicePointManager.DefaultConnectionLimit = 100;

        var services = new ServiceCollection();

        UtilityServices.RegisterServices(services);
        ModelServices.RegisterServices(services);
        ViewModelServices.RegisterServices(services);
        ViewServices.RegisterServices(services);

        // The configuration object is constructed right here, while the provider is being
        // generated, not lazily on first resolution like the other singletons.
        _ = services.AddSingleton(new JsonFileConfiguration(ConfigurationFilePath) as IConfiguration);
        _ = services.AddSingleton<IConsoleVariables, ConsoleVariables>();

        _ = services.AddSingleton<IConsoleService, ConsoleService>();

        _ = services.AddSingleton<GameStateContainer>();
        // Forwarding through the concrete registration makes the read-only interface return the
        // same GameStateContainer instance. Registering the interface with its own implementation
        // type would create a second, separate container.
        _ = services.AddSingleton(sp => sp.GetRequiredService<GameStateContainer>() as IGameStateReadOnlyContainer);

        _ = services.AddSingleton<IControllerService, ControllerService>();
        _ = services.AddSingleton<HoveredCardService>();
        _ = services.AddSingleton<CardHighlightingController>();
        _ = services.AddSingleton<IKeyboardShortcutService, KeyboardShortcutService>();

        // A factory is used so the keyed root UIDocument can be passed explicitly. Its key must
        // match "Root UI Document" exactly, and resolving the shell throws if any of these five
        // dependencies is not registered.
        _ = services.AddSingleton(sp => new ShellContainerControl(
            sp.GetRequiredService<Version>(),
            sp.GetRequiredKeyedService<UIDocument>("Root UI Document"),
            sp.GetRequiredService<IAudioHelper>(),
            sp.GetRequiredService<IClientAuthenticationService>(),
            sp.GetRequiredService<IUserService>()
        ));

        // IShellService resolves to the same shell control instance that the factory above
        // creates.
        _ = services.AddSingleton(sp => sp.GetRequiredService<ShellContainerControl>() as IShellService);

        // Menu controls are registered only by concrete type, so consumers must request that exact
        // type.
        _ = services.AddSingleton<TaskProgressMenuControl>();
        _ = services.AddSingleton<LoginMenuControl>();
        _ = services.AddSingleton<FrontMenuControl>();
        _ = services.AddSingleton<NewGameControl>();
        _ = services.AddSingleton<LoadMenuControl>();
        _ = services.AddSingleton<SaveMenuControl>();
        _ = services.AddSingleton<GenerationConfigMenuControl>();
        _ = services.AddSingleton<TopupMenuControl>();
        _ = services.AddSingleton<PromoCodeMenuControl>();
        _ = services.AddSingleton<OptionsMenuControl>();
        _ = services.AddSingleton<GameLoadingMenuControl>();

        _ = services.AddSingleton<IBugReportingService, BugReportingService>();

        _ = services.AddSingleton<IControllerParameters, ControllerParameters>();

        _ = services.AddSingleton<IGenerationConfigurationStore, GenerationConfigService>();
        _ = services.AddSingleton<ISavedGameStore, SavedGameStore>();
        _ = services.AddSingleton<IUnityDataParameters, UnityDataParameters>();
        _ = services.AddSingleton<IUserDataParameters, UserDataParameters>();
        _ = services.AddSingleton<IPregeneratedGameStore, PregeneratedGameStore>();

        _ = services.AddSingleton<UserSettings>();
        // Both settings interfaces resolve to the single UserSettings object rather than to
        // separate copies.
        _ = services.AddSingleton<INewGameSettings>(sp => sp.GetRequiredService<UserSettings>());
        _ = services.AddSingleton<IViewSettings>(sp => sp.GetRequiredService<UserSettings>());

        // Singletons and factory lambdas run on first resolution, so constructor or factory
        // failures show up then, not here.
        return services.BuildServiceProvider();
    }
}
