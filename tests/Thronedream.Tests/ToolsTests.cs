/*
 * Drives a running game through the test player to check its tools: the story window and its HTML
 * export, copying a hovered card's image, manual and automatic bug reports, and the developer
 * console's commands, history and error replies. Every test goes through InAStartedGame, which
 * signs in, sets two console variables and starts a game. It stops at the first card pick, runs
 * the test body and then quits the player whatever happens. The tests reach the game's services
 * through the provider read by reflection from GameManager, act through Player.Run lines, and find
 * the files the game writes by their last write time.
 */
using System.Diagnostics;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Main;
using Telmetra.Thronedream.Main.Controller;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Story;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.Utility.ConsoleStats;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Thronedream.View.Controls;
using Unity.Services.UserReporting;
using UnityEngine;
using UnityEngine.UIElements;
using UnityPlayer;
using Xunit;

namespace Thronedream.Tests;

// The game's tools in a started game under the player stand-in: the story window and its export, copying a card as an
// image, bug reports (asked for, and offered after a crash) and the developer console with its commands.
[Collection("server")]
public class ToolsTests(ServerFixture server)
{
    static bool IsShown(string name) => Player.Shown().Any(e => e.name == name);

    /// <summary>
    /// Unlike the start test's version, this one asserts the condition after the loop, so a timeout
    /// fails at the wait itself. The default is 30 seconds; Console passes 60.
    /// </summary>
    static void WaitUntil(Func<bool> condition, double seconds = 30)
    {
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(seconds)) Player.Run("wait 0.1");
        Assert.True(condition());
    }

    /// <summary>
    /// The line is passed as the failure message, so a step the player refuses names itself in the
    /// test output.
    /// </summary>
    static void Do(string line) => Assert.True(Player.Run(line), line);

    static VisualElement Shown(string name) => Player.Shown().First(e => e.name == name);

    static string Text(VisualElement root, string name) => root.Q<TextElement>(name).text;

    /// <summary>
    /// Reads the private static ServiceProvider field of GameManager by reflection, giving the
    /// tests the container the running game resolves from.
    /// </summary>
    static IServiceProvider Services() =>
        (IServiceProvider)typeof(GameManager).GetField("ServiceProvider", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    /// <summary>
    /// Resolved again on each access, so it follows whatever provider the field holds at that
    /// moment.
    /// </summary>
    static IControllerService Controller => Services().GetRequiredService<IControllerService>();

    /// <summary>Starts the player, signs in and starts a game without enrichment (its toggle shown through the console),
    /// with the plain act goal, up to the first card pick; then runs the test and quits.</summary>
    static void InAStartedGame(Action test, bool enriched = false)
    {
        Environment.SetEnvironmentVariable("THRONEDREAM_USER_DATA", ModelProvider.UserData);
        var context = SynchronizationContext.Current;
        try
        {
            Assert.True(Player.Start());
            WaitUntil(() => IsShown("login-button"));
            Do("click login-button");
            WaitUntil(() => IsShown("new-game-button"));
            // BackQuote opens the console for the two Set lines, and the second BackQuote closes
            // it before the new-game screen is opened.
            Do("key BackQuote");
            Console("Set UI_ShowEnrichmentToggle 1");
            Console("Set Act_NonAI_Goal1 BASELINE");
            Do("key BackQuote");
            Do("click new-game-button");
            // The toggle is set in both cases. Only an enriched game also gets a prompt.
            Do("set enrichment-toggle " + (enriched ? "true" : "false"));
            if (enriched) Do("set prompt-text-field A river kingdom");
            Do("click start-button");
            WaitUntil(() => IsShown("primary-action-button"));
            Do("click primary-action-button");
            WaitUntil(() => IsShown("draft-window-control"));
            // Confirms the game reached its draft step. The crash test relies on this when it
            // moves the step away.
            Assert.Equal(GameStep.PlayerDraftSelection, Controller.GameState.Step);
            test();
        }
        finally
        {
            // Quitting and restoring the saved context happen even when the test body throws, so
            // the next test starts a fresh player.
            Player.Quit();
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }

    static string ConsoleText() => Text(Shown("console-control"), "text-label");

    /// <summary>Types a line into the open console, presses Enter and returns what it answered.</summary>
    static string Console(string line)
    {
        // The text before the line is kept, so Answer can tell that no reply has arrived yet.
        var before = ConsoleText();
        Do("set input-field " + line);
        Do("key Return");
        // The console keeps its last 48K characters: the answer is what follows the last echo of the line.
        var echo = "\n> " + line + "\n";
        // Answer is empty while the label is unchanged; otherwise it is everything after the last
        // echo. For example, "...\n> AddGold 5\nAdded 5 Gold.\n" gives "Added 5 Gold.\n".
        string Answer() => ConsoleText() == before ? "" : ConsoleText()[(ConsoleText().LastIndexOf(echo) + echo.Length)..];
        // Every reply ends with a newline, so waiting for one avoids reading a reply still being
        // written. The wait here is 60 seconds rather than the default 30.
        WaitUntil(() => Answer().EndsWith('\n'), 60);
        return Answer();
    }

    /// <summary>
    /// Callers take `since` one second before acting, so a file written in that second still passes
    /// the filter, while files left in the folder by earlier runs are ignored.
    /// </summary>
    static List<string> NewFiles(string folder, string pattern, DateTime since) =>
        Directory.GetFiles(folder, pattern).Where(f => File.GetLastWriteTimeUtc(f) >= since).ToList();

    [Fact]
    public void TheStoryWindowShowsItsFiltersAndAGameWithoutEnrichmentHasNoStoryToExport()
    {
        // A balance of 0 here and in the other plain tests, since the game is started without
        // enrichment.
        server.SetCredits(0).GetAwaiter().GetResult();
        InAStartedGame(() =>
        {
            var since = DateTime.UtcNow.AddSeconds(-1);
            Do("click story-button");
            WaitUntil(() => IsShown("story-window-control"));
            var window = Shown("story-window-control");
            string[] toggles = ["intro-toggle", "events-toggle", "threats-toggle", "effects-toggle", "player-cards-toggle",
                "combat-toggle", "board-changes-toggle", "card-tooltips-toggle", "turns-toggle"];
            // All nine filter toggles start switched on.
            Assert.All(toggles, t => Assert.True(window.Q<Toggle>(t).value));
            Assert.StartsWith("The tale of ", Text(window, "window-title-label"));
            // The view maps the story only for an enriched game.
            Assert.Empty(Controller.ViewState.StoryElements);
            Do("set events-toggle false");
            Assert.False(window.Q<Toggle>("events-toggle").value);

            Do("click export-button");
            // A game with no story writes no export file, so no new story_export_*.html may appear
            // in the temp folder.
            Assert.Empty(NewFiles(Path.GetTempPath(), "story_export_*.html", since));

            Do("click close-button");
            Assert.False(IsShown("story-window-control"));
            Assert.Equal(0, Player.ErrorCount);
        });
    }

    [Fact]
    public void TheStoryOfAnEnrichedGameIsFilteredAndExportedAsHtml()
    {
        // A large balance keeps the enriched game from failing for lack of credits.
        server.SetCredits(100000).GetAwaiter().GetResult();
        InAStartedGame(() =>
        {
            var since = DateTime.UtcNow.AddSeconds(-1);
            Do("click story-button");
            WaitUntil(() => IsShown("story-row-control"));
            var window = Shown("story-window-control");
            // Counts only rows whose IsShown is true, so rows hidden by a filter are left out.
            int Rows() => window.Q<ListView>("story-listview").Query<VisualElement>("story-row-control").ToList().Count(r => r.IsShown);
            int all = Rows();
            // At least two rows are needed so that switching one filter off can leave a count
            // between 1 and all − 1.
            Assert.True(all >= 2);
            Assert.Contains(window.Q<ListView>("characters-listview").Query<Label>("text-label").ToList(), l => l.text == Controller.GameState.PCName);

            Do("set intro-toggle false");
            var filtered = window.Q<ListView>("story-listview").Query<VisualElement>("story-row-control").ToList().Where(r => r.IsShown).ToList();
            Assert.InRange(filtered.Count, 1, all - 1);

            Do("click export-button");
            WaitUntil(() => NewFiles(Path.GetTempPath(), "story_export_*.html", since).Count == 1);
            var html = File.ReadAllText(NewFiles(Path.GetTempPath(), "story_export_*.html", since)[0]);
            Assert.StartsWith("<!DOCTYPE html>", html);
            // Each exported row opens with one story-row div, so splitting on it gives one piece
            // more than there are rows: three rows give four pieces.
            Assert.Equal(filtered.Count, html.Split("<div class=\"story-row\">").Length - 1);
            // The player's opener, stubs/Desktop/xdg-open, was handed the file.
            Assert.Contains(NewFiles(Path.GetTempPath(), "story_export_*.html", since)[0], File.ReadAllLines(Path.Combine(ModelProvider.UserData, "opened.log")));
            Assert.DoesNotContain("Error: ", File.ReadAllText(Application.consoleLogPath));
            // Every non-empty label of a shown row, except the turn label, must appear in the
            // file, compared in its HtmlEncode form.
            foreach (var label in filtered.SelectMany(r => r.Query<Label>().ToList()).Where(l => l.name != "turn-label" && !string.IsNullOrEmpty(l.text)))
                Assert.Contains(System.Net.WebUtility.HtmlEncode(label.text), html);

            Do("set intro-toggle true");
            // Switching the filter back on must bring back the full row count.
            Assert.Equal(all, Rows());

            // The model's story as HTML, from the templates in StreamingAssets.
            var story = Services().GetRequiredService<IStoryService>().GetStoryAsHtml(Controller.GameState);
            Assert.StartsWith("<!DOCTYPE html>", story);
            // One `<div class="` per story entry is expected, so the split gives one piece more
            // than Story.Count.
            Assert.Equal(Controller.GameState.Story.Count, story.Split("<div class=\"").Length - 1);
            Assert.Contains(Controller.GameState.PCName, story);
        }, enriched: true);
    }

    [Fact]
    public void CtrlCOverAHoveredCardWritesItsImage()
    {
        server.SetCredits(0).GetAwaiter().GetResult();
        InAStartedGame(() =>
        {
            var since = DateTime.UtcNow.AddSeconds(-1);
            Do("hover hand-control/card-control");
            Do("key LeftControl+C");
            // Waits for the clipboard script to appear; the PNG is then looked up with Single,
            // which also fails if more than one was written.
            WaitUntil(() => NewFiles(Path.GetTempPath(), "copy_to_clipboard_*.ps1", since).Count == 1);

            var png = NewFiles(Path.GetTempPath(), "card_*.png", since).Single();
            // The first four bytes of a PNG file are 0x89 followed by the letters P, N and G.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(png)[..4]);
            // The script hands the PNG to the clipboard through powershell.exe, the player's stubs/Desktop stand-in.
            var script = File.ReadAllText(NewFiles(Path.GetTempPath(), "copy_to_clipboard_*.ps1", since).Single());
            Assert.Contains("[System.Windows.Forms.Clipboard]::SetDataObject", script);
            var clipboard = Path.Combine(ModelProvider.UserData, "clipboard.png");
            // The wait requires the copy to exist and hold data before its bytes are compared with
            // the card image.
            WaitUntil(() => NewFiles(ModelProvider.UserData, "clipboard.png", since).Count == 1 && new FileInfo(clipboard).Length > 0);
            Assert.Equal(File.ReadAllBytes(png), File.ReadAllBytes(clipboard));
            Assert.DoesNotContain("Error: ", File.ReadAllText(Application.consoleLogPath));
            Assert.Equal(0, Player.ErrorCount);
        });
    }

    [Fact]
    public void TheBugReportButtonSendsTheDescriptionWithTheLastSaveAndTheLog()
    {
        server.SetCredits(0).GetAwaiter().GetResult();
        InAStartedGame(() =>
        {
            Do("click bug-report-button");
            WaitUntil(() => IsShown("bug-reporting-control"));
            Assert.False(IsShown("automatic-bug-catch-label"));

            // Submitting with an empty description must be refused with a message box.
            Do("click submit-button");
            WaitUntil(() => IsShown("message-box-control"));
            Assert.Equal("Please provide a description of the bug.", Text(Shown("message-box-control"), "message-label"));
            Do("click ok-button");

            var description = "The draft window shows three cards but the second one has no title at all";
            // A description longer than 32 characters is used, so the summary below must be
            // shortened.
            Do($"set description-text-field {description}");
            Do("click submit-button");
            WaitUntil(() => IsShown("message-box-control"));
            Assert.Equal("Bug report submitted. Thank you.", Text(Shown("message-box-control"), "message-label"));
            Assert.False(IsShown("bug-reporting-control"));

            var folder = UserReportingService.LastReportFolder;
            // The summary keeps the first 32 characters and appends "...", which here gives "The
            // draft window shows three car...".
            Assert.Equal(description[..32] + "...", File.ReadAllText(Path.Combine(folder, "summary.txt")));
            Assert.Equal(description, File.ReadAllText(Path.Combine(folder, "description.txt")));
            var save = Controller.LastSaveFilePath;
            // The report folder must hold a byte-for-byte copy of the last save, under the save's
            // own file name.
            Assert.Equal(File.ReadAllBytes(save), File.ReadAllBytes(Path.Combine(folder, Path.GetFileName(save))));
            Assert.Contains("Processing game action", File.ReadAllText(Path.Combine(folder, "Player.log")));
            Assert.True(File.Exists(Path.Combine(folder, "screenshot.png")));
            Assert.Equal(0, Player.ErrorCount);
        });
    }

    [Fact]
    public void ACrashWhileProcessingAnActionOffersABugReportAndReturnsToTheMenu()
    {
        server.SetCredits(0).GetAwaiter().GetResult();
        InAStartedGame(() =>
        {
            var folderBefore = UserReportingService.LastReportFolder;
            // The game moved on under the draft window: picking a card is no longer the player's turn.
            Controller.ApplyCommandMutation(g => g.WithStep(GameStep.PlayerActionPhase), false).GetAwaiter().GetResult();
            // Clicking a card in the draft window now fails inside the game's action processing,
            // which must open the report form with the automatic-catch label.
            Do("click draft-window-control/card-control");
            WaitUntil(() => IsShown("automatic-bug-catch-label"));
            Assert.True(IsShown("bug-reporting-control"));

            Do("click submit-button");
            // The folder is compared with the one recorded before the crash, so the wait ends only
            // when a new report has been written.
            WaitUntil(() => UserReportingService.LastReportFolder != folderBefore);
            var folder = UserReportingService.LastReportFolder;
            // With no description typed, the summary is a single dash.
            Assert.Equal("-", File.ReadAllText(Path.Combine(folder, "summary.txt")));
            Assert.Contains("It is not the player's turn to choose a card.", File.ReadAllText(Path.Combine(folder, "Player.log")));
            // After the report, the game must return to the front menu and close both the game
            // view and the form.
            WaitUntil(() => IsShown("front-menu-control"));
            Assert.False(IsShown("game-control"));
            Assert.False(IsShown("bug-reporting-control"));
        });
    }

    [Fact]
    public void TheConsoleOpensWithTheBackQuoteRunsTheTypedLineAndWalksItsHistory()
    {
        server.SetCredits(0).GetAwaiter().GetResult();
        InAStartedGame(() =>
        {
            Assert.False(IsShown("console-control"));
            Do("key BackQuote");
            Assert.True(IsShown("console-control"));

            // Each command appears on its own line as its name followed by " - ".
            var commands = Console("ShowCommands");
            foreach (var name in new[] { "AddGold", "AddSupplies", "AddInfluence", "AddStrengthToAllFriendly", "AnimationSpeed", "DiscardRandomly",
                         "GenerateDemoCards", "LoadVariables", "ResetAllVariables", "SaveVariables", "Set", "ShowCommands", "ShowStats", "ShowVariables" })
                Assert.Contains("\n" + name + " - ", commands);
            Console("AnimationSpeed");

            var input = Shown("console-control").Q<TextField>("input-field");
            // History runs newest first: the two lines typed in this test, then the last line
            // InAStartedGame typed. Down walks back the other way, and stepping past the newest
            // entry clears the field.
            Do("key UpArrow");
            Assert.Equal("AnimationSpeed", input.value);
            Do("key UpArrow");
            Assert.Equal("ShowCommands", input.value);
            Do("key UpArrow");
            Assert.Equal("Set Act_NonAI_Goal1 BASELINE", input.value);
            Do("key DownArrow");
            Assert.Equal("ShowCommands", input.value);
            Do("key DownArrow");
            Do("key DownArrow");
            Assert.Equal("", input.value);

            Do("key BackQuote");
            Assert.False(IsShown("console-control"));

            // Without AppSettings:DeveloperMode the key does not open it.
            var settings = Path.Combine(ModelProvider.UserData, "appsettings-player.json");
            // Writes a player settings file with DeveloperMode false into the user data folder for
            // the separate console built below.
            File.WriteAllText(settings, "{ \"AppSettings\": { \"DeveloperMode\": false } }");
            var services = Services();
            // This separate ConsoleService reads that file and shares the running game's console
            // control, variables and stats; the game's own console service is left as it is.
            var console = new Telmetra.Thronedream.Main.Console.ConsoleService(new JsonFileConfiguration(settings),
                services.GetRequiredService<ConsoleControl>(), services, services.GetRequiredService<IConsoleVariables>(), services.GetServices<IConsoleStat>());
            // One simulated frame: the key goes down, Update sees it, the key is released and
            // EndFrame closes the frame. The short wait then lets the view update before the
            // check.
            Input.SetKey(KeyCode.BackQuote, true);
            console.Update();
            Input.SetKey(KeyCode.BackQuote, false);
            Input.EndFrame();
            Do("wait 0.1");
            Assert.False(IsShown("console-control"));
            Assert.Equal(0, Player.ErrorCount);
        });
    }

    [Fact]
    public void EveryConsoleCommandRunsAndTheGameCommandsChangeTheGame()
    {
        server.SetCredits(0).GetAwaiter().GetResult();
        InAStartedGame(() =>
        {
            Do("key BackQuote");

            // Variables
            Assert.Contains("\nUI_ShowEnrichmentToggle = 1", Console("ShowVariables"));
            // Set, save, reset and load in turn: the value 3 must be back after the reset showed
            // 1.
            Console("Set Act_RewardMultiplier 3");
            Assert.Contains("\nAct_RewardMultiplier = 3", Console("ShowVariables"));
            Assert.Contains("vars-test.json", Console("SaveVariables vars-test.json"));
            Console("ResetAllVariables");
            Assert.Contains("\nAct_RewardMultiplier = 1 ", Console("ShowVariables"));
            Assert.Contains("vars-test.json", Console("LoadVariables vars-test.json"));
            Assert.Contains("\nAct_RewardMultiplier = 3", Console("ShowVariables"));
            // Only the "Stats:" heading is checked, since the stat values depend on the game.
            Assert.StartsWith("Stats:", Console("ShowStats"));

            // The game
            int Amount(Resource r) => Controller.GameState.Resources.GetAmount(r);
            // Each resource check reads the amount before the command and expects exactly the
            // added amount on top of it.
            var gold = Amount(Resource.Gold);
            Assert.Equal("Added 5 Gold.\n", Console("AddGold 5"));
            Assert.Equal(gold + 5, Amount(Resource.Gold));
            var supplies = Amount(Resource.Supplies);
            // With no argument, AddSupplies is expected to add 10.
            Console("AddSupplies");
            Assert.Equal(supplies + 10, Amount(Resource.Supplies));
            var influence = Amount(Resource.Influence);
            Console("AddInfluence 2");
            Assert.Equal(influence + 2, Amount(Resource.Influence));

            var zones = Services().GetRequiredService<IZoneService>();
            System.Collections.Immutable.ImmutableArray<Card> Units() => zones.GetCards(Controller.GameState, CardType.Unit, CardZone.InPlay, CardOwnershipQuery.Player);
            // Strengths are keyed by card ID, so each unit is compared with its own earlier value.
            var strength = Units().ToDictionary(u => u.ID, u => u.Strength);
            Assert.Equal("Added 2 strength to all friendly units.\n", Console("AddStrengthToAllFriendly 2"));
            Assert.All(Units(), u => Assert.Equal(strength[u.ID] + 2, u.Strength));

            var hand = Controller.GameState.Hand.Count;
            Assert.Equal("Discarded a random card.\n", Console("DiscardRandomly"));
            Assert.Equal(hand - 1, Controller.GameState.Hand.Count);

            Assert.Equal("Animation speed = 2\n", Console("AnimationSpeed 2"));
            // The console sets DOTween's global time scale, and the next line sets it back to 1 so
            // later animations run at normal speed.
            Assert.Equal(2f, DG.Tweening.DOTween.timeScale);
            Console("AnimationSpeed 1");

            Assert.Contains("Done loading and resaving pregenerated games.", Console("ReloadSavePregenGames"));

            Assert.Equal("Generating 3 cards...\nDone.\n", Console("GenerateDemoCards 3"));
            Assert.True(IsShown("demo-cards-window-control"));
            // The demo window must hold exactly as many card controls as were asked for.
            Assert.Equal(3, Shown("demo-cards-window-control").Query<VisualElement>("card-control").ToList().Count);

            // The raw images are read from Resources/RawIcons and RawConcepts; two raw icons ship and no raw concept.
            var icons = Console("PrepareIcons");
            Assert.EndsWith("Icons prepared!\n", icons);
            // Prepared icons are written under Assets/Resources in the folder above the data path,
            // which is where the test looks for them.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(Application.dataPath), "Assets", "Resources", "Icons", "metric-turns.png")));
            Assert.EndsWith("concept_fallback... done\nConcepts prepared!\n", Console("PrepareConcepts"));
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(Application.dataPath), "Assets", "Resources", "Concepts", "concept_fallback.png")));
            Assert.Equal(0, Player.ErrorCount);
        });
    }

    [Fact]
    public void TheConsoleAnswersAnUnknownCommandAndBadArguments()
    {
        server.SetCredits(0).GetAwaiter().GetResult();
        InAStartedGame(() =>
        {
            Do("key BackQuote");
            Assert.Equal("Command not recognized\n", Console("Foo"));
            // Command names are matched case-sensitively, so the lowercase spelling is not
            // recognized.
            Assert.Equal("Command not recognized\n", Console("showcommands"));
            Assert.Equal("Usage: Set <name> <value>\n", Console("Set"));
            // A failing command's reply starts with a newline and then "Error: " and the exception
            // message.
            Assert.Equal("\nError: Unknown console variable 'Nope'\n", Console("Set Nope 3"));
            Assert.StartsWith("\nError: Could not find file", Console("LoadVariables missing.json"));

            var gold = Controller.GameState.Resources.Gold;
            // A number that does not parse leaves the gold unchanged.
            Assert.Equal("\nError: The input string 'x' was not in a correct format.\n", Console("AddGold x"));
            Assert.Equal(gold, Controller.GameState.Resources.Gold);
            Assert.Equal("\nError: The input string 'fast' was not in a correct format.\n", Console("AnimationSpeed fast"));
            Assert.StartsWith("\nError: ", Console("AddStrengthToAllFriendly two"));
            Assert.StartsWith("\nError: ", Console("GenerateDemoCards many"));
            // The errors were all answered inside the console, so the player has logged none.
            Assert.Equal(0, Player.ErrorCount);
        });
    }
}
