/*
 * Tests saving and loading at two levels. One works directly through the game service and
 * SavedGameStore on files in the saves folder; the other drives the running game's interface
 * through Player with text commands such as click, set, key, focus and wait. Play sets the
 * server's credits to zero, starts the player, signs in and waits for the front menu, then always
 * quits and restores the synchronization context that was current before. Most tests empty the
 * saves folder first, so they only meet files they wrote themselves. WaitUntil polls for up to 30
 * seconds and fails with the names then shown, which tells what screen the game was on.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Main;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using UnityEngine;
using UnityEngine.UIElements;
using UnityPlayer;
using Xunit;

namespace Thronedream.Tests;

// Saving, loading, continuing and deleting games, the pregenerated games, the options, the generation settings, the
// camera and the window's focus: through the program's own classes and the player stand-in driven in-process.
[Collection("server")]
public class SaveTests(ServerFixture server)
{
    // A seed whose game without enrichment reaches its introduction.
    const int Seed = 1139577588;
    /// <summary>
    /// Shared by every test in the class. Store works on the provider's user-data folders, and Play
    /// points the running game at ModelProvider.UserData through an environment variable, so both
    /// sides see the same files.
    /// </summary>
    static readonly IServiceProvider Provider = ModelProvider.Build();
    static readonly IGameService Games = Provider.GetRequiredService<IGameService>();
    static readonly IUserDataParameters Folders = Provider.GetRequiredService<IUserDataParameters>();
    static readonly SavedGameStore Store = new(Folders);

    /// <summary>
    /// Compares names among the elements Player reports as shown.
    /// </summary>
    static bool IsShown(string name) => Player.Shown().Any(e => e.name == name);

    /// <summary>
    /// Each poll advances the game by 0.1 seconds through Player.Run. The condition is checked once
    /// more after the loop, so a timeout fails with the non-blank names of the visible elements.
    /// </summary>
    static void WaitUntil(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(30)) Player.Run("wait 0.1");
        Assert.True(condition(), string.Join(" ", Player.Shown().Select(e => e.name).Where(n => n != "")));
    }

    /// <summary>
    /// First throws when no shown text element has that name.
    /// </summary>
    static string Text(string name) => Player.Shown().OfType<TextElement>().First(e => e.name == name).text;

    /// <summary>
    /// Reads the element's non-indexed value property by reflection, so one helper serves sliders,
    /// toggles and dropdowns. The cast throws if T does not match the property's type.
    /// </summary>
    static T Value<T>(string name)
    {
        var e = Player.Shown().First(e => e.name == name);
        return (T)e.GetType().GetProperties().First(p => p.Name == "value" && p.GetIndexParameters().Length == 0).GetValue(e);
    }

    /// <summary>
    /// Player.Run returns false when a command fails, and the failing command becomes the message.
    /// </summary>
    static void Run(string line) => Assert.True(Player.Run(line), line);

    static void ClearSaves()
    {
        // Only files are deleted; subfolders stay.
        foreach (var file in Directory.GetFiles(Folders.SavesFolder)) File.Delete(file);
    }

    /// <summary>
    /// The false flag leaves images out of the save, as the Plain save in the packaging test shows.
    /// </summary>
    static async Task SaveNewGame(string name, int difficulty = 0) =>
        await Games.Save(await Games.StartNewGameAsync(Seed, difficulty, false, "", NarrativeLevel.Core), Store.GetSaveFilePath(name), false);

    /// <summary>The player started, signed in and at the front menu; quit when the body ends.</summary>
    void Play(Action body)
    {
        // Every session starts at zero credits, so generation through the server fails unless a
        // test adds credits.
        server.SetCredits(0).GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("THRONEDREAM_USER_DATA", ModelProvider.UserData);
        // Kept so the finally block can put it back after Player.Quit.
        var context = SynchronizationContext.Current;
        try
        {
            Assert.True(Player.Start());
            WaitUntil(() => IsShown("login-button"));
            Run("click login-button");
            // The credits label must have loaded as well as the menu before the body runs.
            WaitUntil(() => IsShown("front-menu-control") && Text("credits-label").StartsWith("Credits:"));
            body();
        }
        finally
        {
            Player.Quit();
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }

    /// <summary>A new game without enrichment, as NewGame starts one, then back at the front menu.</summary>
    static void StartGame()
    {
        // The backquote key opens the console, and the command typed there makes the enrichment
        // toggle visible. The second backquote closes the console before the menus are used.
        Run("key BackQuote");
        Run("set input-field \"Set UI_ShowEnrichmentToggle 1\"");
        Run("key Return");
        Run("key BackQuote");
        Run("click new-game-button");
        Run("set enrichment-toggle false");
        Run($"set seed-text-field {Seed}");
        Run("click start-button");
        WaitUntil(() => IsShown("intro-window-control"));
    }

    static void BackToMenu()
    {
        Run("click back-to-menu-button");
        WaitUntil(() => IsShown("front-menu-control"));
    }

    /// <summary>
    /// Seed input is allowed before any test runs, since StartGame and the pregenerated test both
    /// type a seed.
    /// </summary>
    static SaveTests() => PlayerPrefs.SetInt("AllowSeedInput", 1);

    [Fact]
    public void SaveMenuSavesTheGameInMemoryAsksBeforeOverwritingKeepsTheBackupAndDeletes()
    {
        ClearSaves();
        Play(() =>
        {
            StartGame();
            BackToMenu();
            Run("click save-game-button");
            Run("set save-filename-textfield Ysolde");
            Run("click save-button");
            WaitUntil(() => IsShown("front-menu-control"));
            // Saving from the menu writes the game still held in memory after StartGame.
            Assert.True(File.Exists(Store.GetSaveFilePath("Ysolde")));

            Run("click save-game-button");
            Run("set save-filename-textfield Ysolde");
            Run("click save-button");
            Assert.Equal("A save file with that name already exists. Do you want to overwrite the previous save?", Text("message-label"));
            Run("click ok-button");
            WaitUntil(() => IsShown("front-menu-control"));

            // Overwriting keeps the old file under the same name with a _(prev) suffix, so two
            // saves are listed.
            Assert.Equal(["Ysolde", "Ysolde_(prev)"], Store.GetSavedGames().Select(g => g.FilePath).Order());
            Run("click save-game-button");
            Run("click delete-button");
            Assert.Equal("Are you sure you want to delete this save file?", Text("message-label"));
            Run("click ok-button");
            // Confirming deletes one of the two, leaving one file and one row.
            Assert.Single(Store.GetSavedGames());
            Assert.Single(Player.Shown(), e => e.name == "saved-file-row");
            Run("click cancel-button");
            // Continue still works with the one remaining save.
            Run("click continue-game-button");
            WaitUntil(() => IsShown("game-control") && !IsShown("front-menu-control"));
        });
    }

    [Fact]
    public async Task PackagingForSharingCarriesTheImagesToAnotherComputer()
    {
        // Three bytes are enough, since only the bytes are compared after the round trip.
        var image = Path.Combine(Folders.ImageCacheFolder, "ruler-shared.png");
        File.WriteAllBytes(image, [1, 2, 3]);
        var game = (await Games.StartNewGameAsync(Seed, 0, false, "", NarrativeLevel.Core)).WithPCImageID("ruler-shared.png");
        await Games.Save(game, Store.GetSaveFilePath("Shared"), true);
        await Games.Save(game, Store.GetSaveFilePath("Plain"), false);
        // The image is deleted before loading, so its return can only come from the shared save.
        File.Delete(image);

        // The plain save carries ImageData as null.
        Assert.Equal(JTokenType.Null, JObject.Parse(File.ReadAllText(Store.GetSaveFilePath("Plain")))["ImageData"].Type);
        await Games.LoadAsync(Store.GetSaveFilePath("Shared"), false);

        Assert.Equal([1, 2, 3], File.ReadAllBytes(image));
    }

    [Fact]
    public void AnEmptyOrUnsafeNameIsRefused()
    {
        // The sanitizer changes a slash, yet the menu refuses the name rather than saving it in
        // sanitized form.
        Assert.NotEqual("a/b", Store.SanitizeFileName("a/b"));
        ClearSaves();
        Play(() =>
        {
            StartGame();
            BackToMenu();
            Run("click save-game-button");
            // The first entry is a pair of quote marks, which the set command turns into an empty
            // name.
            foreach (var name in new[] { "\"\"", "a/b" })
            {
                Run($"set save-filename-textfield {name}");
                Run("click save-button");
                Assert.Equal("Invalid characters in file name. Please try again.", Text("message-label"));
                Run("click ok-button");
            }
            // No file was written, and no backup either.
            Assert.Empty(Directory.GetFileSystemEntries(Folders.SavesFolder));
        });
    }

    [Fact]
    public void LoadMenuListsTheSavesDeletesOneAfterConfirmingAndLoadsOne()
    {
        ClearSaves();
        SaveNewGame("Older").GetAwaiter().GetResult();
        SaveNewGame("Newer").GetAwaiter().GetResult();
        // Backdating Older by an hour makes Newer the most recent save by write time.
        File.SetLastWriteTime(Store.GetSaveFilePath("Older"), DateTime.Now.AddHours(-1));
        Play(() =>
        {
            Run("click load-game-button");
            // The newest save is listed first, and its label begins with the name and a line
            // break.
            Assert.StartsWith("Newer\n", Text("label"));
            Run("click delete-button");
            Assert.Equal("Are you sure you want to delete this save file?", Text("message-label"));
            Run("click ok-button");
            Assert.False(File.Exists(Store.GetSaveFilePath("Newer")));
            Assert.Single(Player.Shown(), e => e.name == "saved-file-row");

            // The one remaining row, Older, is the one loaded.
            Run("click load-button");
            WaitUntil(() => IsShown("game-control") && !IsShown("load-menu-control"));
        });
    }

    [Fact]
    public void ACorruptSaveGivesTheLoadFailedMessage()
    {
        ClearSaves();
        // Truncated JSON that follows a version field.
        File.WriteAllText(Store.GetSaveFilePath("Broken"), "{\"Version\":\"0.34.0\", broken");
        // LoadAsync returns null on this file instead of throwing.
        Assert.Null(Games.LoadAsync(Store.GetSaveFilePath("Broken"), true).GetAwaiter().GetResult());
        Play(() =>
        {
            // Continue and the load menu each report the failure with their own message.
            Run("click continue-game-button");
            WaitUntil(() => IsShown("message-label"));
            Assert.Equal("Failed to load most recent saved game. The save file may be corrupt or incompatible with this version of the game.", Text("message-label"));
            Run("click ok-button");
            WaitUntil(() => IsShown("front-menu-control"));

            Run("click load-game-button");
            Run("click load-button");
            WaitUntil(() => IsShown("message-label"));
            Assert.Equal("Failed to load game. The save file may be corrupt or incompatible with this version of the game.", Text("message-label"));
            Run("click ok-button");
            WaitUntil(() => IsShown("front-menu-control"));
        });
    }

    [Fact]
    public void WithoutASaveOrAGameThereIsNothingToContinue()
    {
        ClearSaves();
        // A fresh store finds no save in the emptied folder.
        Assert.Null(new SavedGameStore(Folders).CachedMostRecentSaveFilePath);
        Play(() =>
        {
            // With no save and no game in memory, neither button is shown.
            Assert.False(IsShown("continue-game-button"));
            Assert.False(IsShown("save-game-button"));
        });
    }

    [Fact]
    public async Task DeletingTheMostRecentSaveLeavesTheNextOneToContinue()
    {
        ClearSaves();
        await SaveNewGame("Older");
        await SaveNewGame("Newer");
        File.SetLastWriteTime(Store.GetSaveFilePath("Older"), DateTime.Now.AddHours(-1));
        // A fresh store picks the newest file by write time as its cached most recent path.
        var store = new SavedGameStore(Folders);
        Assert.Equal(Store.GetSaveFilePath("Newer"), store.CachedMostRecentSaveFilePath);

        // After deleting that file, the cache moves on to the next newest save.
        store.DeleteSaveFile("Newer");

        Assert.Equal(Store.GetSaveFilePath("Older"), store.CachedMostRecentSaveFilePath);
    }

    [Fact]
    public async Task ASaveIsListedByTheNameItWasSavedUnder()
    {
        ClearSaves();
        await SaveNewGame("my.json game");

        // The listed name keeps the dot and the space exactly as given.
        var (name, _) = Assert.Single(Store.GetSavedGames());

        Assert.Equal("my.json game", name);
        Assert.True(File.Exists(Store.GetSaveFilePath(name)));
    }

    [Fact]
    public void ContinueLoadsTheMostRecentSave()
    {
        ClearSaves();
        SaveNewGame("Latest").GetAwaiter().GetResult();
        Assert.Equal(Store.GetSaveFilePath("Latest"), new SavedGameStore(Folders).CachedMostRecentSaveFilePath);
        Play(() =>
        {
            Run("click continue-game-button");
            WaitUntil(() => IsShown("game-control") && !IsShown("front-menu-control"));
        });
    }

    [Fact]
    public void APregeneratedGameShipsPreloadsAndStartsWithTheChosenSeedDifficultyAndNarrativeLevel()
    {
        var store = new PregeneratedGameStore(Folders, Games, Provider.GetRequiredService<IConsoleVariables>());
        // Exactly one pregenerated game ships, and its file is the one compared below.
        var path = Assert.Single(store.GetPregeneratedGameFilePaths());
        Assert.Equal("newgame1.json", Path.GetFileName(path));
        var shipped = File.ReadAllText(path);
        // ReloadSavePregenGames resaves it as it is, and its backup is not another pregenerated game.
        store.LoadAndResavePregeneratedGames().ToBlockingEnumerable().ToList();
        // The resaved text is identical, and the resave adds no second path.
        Assert.Equal(shipped, File.ReadAllText(path));
        Assert.Equal(path, Assert.Single(store.GetPregeneratedGameFilePaths()));
        store.LoadPregeneratedGame(path).GetAwaiter().GetResult();
        // Reset takes seed 5, difficulty 3 and Full narrative, while the ruler's name comes from
        // the shipped game.
        var game = Games.ResetPregeneratedGame(Assert.Single(store.PregeneratedGames), 5, 3, NarrativeLevel.Full);
        const string ruler = "The Ruler of Northern Fjord Kingdom";
        Assert.Equal((5, 3, NarrativeLevel.Full, GameStep.IntroGeneration, ruler), (game.Seed, game.Difficulty, game.NarrativeLevel, game.Step, game.PCName));

        Play(() =>
        {
            Run("click new-game-button");
            var tile = Assert.Single(Player.Shown(), e => e.name == "pregenerated-game-control");
            Assert.Equal((ruler, "A ruler whose story begins with: northern fjord kingdom"), (Text("name-label"), Text("description-label")));
            // The portrait is the game's own 64x64 image, not the 1x1 default character.
            Assert.Equal(64, tile.Q<VisualElement>("portrait-image").style.backgroundImage.value.texture.width);
            Run("set difficulty-dropdown Adept");
            Run("set narrative-style-dropdown Core");
            Run($"set seed-text-field {Seed}");
            // Its intro is generated through the server: without credits it ends there.
            Run("click select-button");
            WaitUntil(() => IsShown("status-message-control"));
            // The zero credits set by Play make generation stop here.
            Assert.Equal("Out of credits", Text("message-label"));

            BackToMenu();
            // Task.Run starts the call on the thread pool, so it does not resume on the context
            // the player installed while the test blocks on the result.
            Task.Run(() => server.SetCredits(100)).GetAwaiter().GetResult();
            Run("click new-game-button");
            Run("click select-button");
            // Waits until the intro text has been generated and is not empty.
            WaitUntil(() => IsShown("intro-text-label") && Text("intro-text-label") != "");
            Assert.StartsWith($"Our story's protagonist is {ruler}.", Text("player-description-label"));
            Assert.Equal($"{ruler} takes the throne. northern fjord kingdom", Text("intro-text-label"));
        });
    }

    [Fact]
    public void LoadAsPregeneratedGameStartsASaveAsAPregeneratedGame()
    {
        ClearSaves();
        SaveNewGame("Source").GetAwaiter().GetResult();
        // Removed again in finally, so later tests load saves normally.
        PlayerPrefs.SetInt("LoadAsPregeneratedGame", 1);
        try
        {
            Play(() =>
            {
                Run("click load-game-button");
                Run("click load-button");
                WaitUntil(() => IsShown("intro-window-control"));
                BackToMenu();
                Run("click save-game-button");
                Run("set save-filename-textfield Started");
                Run("click save-button");
                WaitUntil(() => IsShown("front-menu-control"));
            });
        }
        finally
        {
            PlayerPrefs.DeleteKey("LoadAsPregeneratedGame");
        }
        var started = JObject.Parse(File.ReadAllText(Store.GetSaveFilePath("Started")));
        // The started game has difficulty 2, Complicated narrative and a seed other than the one
        // saved.
        Assert.Equal((2, (int)NarrativeLevel.Complicated), ((int)started["Difficulty"], (int)started["NarrativeLevel"]));
        Assert.NotEqual(Seed, (int)started["Seed"]);
    }

    [Fact]
    public void OptionsAreKeptInPlayerPrefsAndReadBackAtTheNextStart()
    {
        // A screen twice the minimum resolution, where the UI size can grow to twice its size.
        (Screen.width, Screen.height) = (3840, 2160);
        try
        {
            Play(() =>
            {
                Run("click options-button");
                // On this screen a slider value of 50 is stored as a UISize of 1.5, and a volume
                // of 40 is stored as 0.4.
                Run("set ui-size-slider 50");
                Run("set volume-slider 40");
                Run("set animate-zoom-toggle false");
                Run("set allow-character-renaming-toggle false");
                Run("click back-button");
            });
            // The options are written to PlayerPrefs.json in the user data folder, with the flags
            // stored as 0 or 1.
            var prefs = JObject.Parse(File.ReadAllText(Path.Combine(ModelProvider.UserData, "PlayerPrefs.json")));
            Assert.Equal((1.5f, 0.4f, 0, 0), ((float)prefs["UISize"], (float)prefs["EffectsVolume"], (int)prefs["AnimationsCanChangeMapZoom"], (int)prefs["RenameCharacterCards"]));
            // A new UserSettings reads the same values back.
            var settings = new UserSettings();
            Assert.Equal((1.5f, 0.4f, false, false), (settings.UISize, settings.EffectsVolume, settings.AnimationsCanChangeMapZoom, settings.RenameCharacterCards));

            Play(() =>
            {
                Run("click options-button");
                // The second session shows the stored positions on the controls.
                Assert.Equal((40f, false, false, 50f), (Value<float>("volume-slider"), Value<bool>("animate-zoom-toggle"), Value<bool>("allow-character-renaming-toggle"), Value<float>("ui-size-slider")));
            });
        }
        finally
        {
            (Screen.width, Screen.height) = (1920, 1080);
            // Removes the keys written above so later sessions start from the defaults.
            foreach (var key in new[] { "EffectsVolume", "AnimationsCanChangeMapZoom", "RenameCharacterCards", "UISize" }) PlayerPrefs.DeleteKey(key);
        }
    }

    [Fact]
    public void GenerationSettingsAreKeptByGenerationConfigService()
    {
        try
        {
            Play(() =>
            {
                Run("click new-game-button");
                Run("click writer-level-deep-button");
                Run("click artist-level-quick-button");
                // A new service instance already sees the choice, so clicking a button stores it
                // at once.
                var config = new GenerationConfigService().GenerationConfig;
                Assert.Equal((WriterSuite.High, ArtistSuite.Low), (config.WriterSuite, config.ArtistSuite));

                Run("click writer-level-standard-button");
                Run("click artist-level-standard-button");
                Run("click writer-level-custom-button");
                // The custom view opens on these three writer choices.
                Assert.Equal(("Advanced", "Standard", "Compact"), (Value<string>("lead-writer-dropdown"), Value<string>("senior-writer-dropdown"), Value<string>("junior-writer-dropdown")));
                Assert.Contains("Balanced: <indent=8em><b>6◆</b> / turn", Text("costs-label"));
                Run("set lead-writer-dropdown Premium");
                Run("click save-button");
                Assert.True(IsShown("new-game-control"));
            });
            // After the save, the stored suite compares equal to WriterSuite(3, 1, 0).
            Assert.Equal(new WriterSuite(3, 1, 0), new GenerationConfigService().GenerationConfig.WriterSuite);
        }
        finally
        {
            foreach (var key in new[] { "GenerationConfig.WriterSuite", "GenerationConfig.ArtistSuite" }) PlayerPrefs.DeleteKey(key);
        }
    }

    [Fact]
    public void TheCameraPansWithTheRightButtonAndZoomsWithTheWheel()
    {
        Play(() =>
        {
            StartGame();
            // Hovering the surface puts the pointer over the board, so the wheel and drag input
            // reach the camera.
            Run("hover Surface");
            var camera = Camera.main.transform;
            var start = camera.position;

            // One wheel step up must lower the camera's height.
            Input.mouseScrollDelta = new Vector2(0, 1);
            Run("wait 0.02");
            Assert.True(camera.position.y < start.y);

            var zoomed = camera.position;
            // The right button, index 1, is held over a frame, then the pointer moves 100 pixels
            // right. The camera must move the opposite way in x while its height stays equal to
            // three decimal places.
            Input.SetMouseButton(1, true);
            Run("wait 0.02");
            Input.mousePosition += new Vector3(100, 0, 0);
            Run("wait 0.02");
            Input.SetMouseButton(1, false);
            Assert.True(camera.position.x < zoomed.x);
            Assert.Equal(zoomed.y, camera.position.y, 3);
        });
    }

    [Fact]
    public void LosingTheFocusLowersTheFrameRate()
    {
        Play(() =>
        {
            // Losing focus caps the frame rate at 30 with vsync off. Regaining it sets the cap
            // back to -1, the platform default, and vsync back to 1.
            Run("focus false");
            Assert.Equal((30, 0), (Application.targetFrameRate, QualitySettings.vSyncCount));
            Run("focus true");
            Assert.Equal((-1, 1), (Application.targetFrameRate, QualitySettings.vSyncCount));
        });
    }
}
