using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Main;
using Telmetra.Thronedream.Main.Controller;
using Telmetra.Thronedream.Main.Controller.States;
using Telmetra.Thronedream.Main.Shell;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Enrichment.Status;
using UnityEngine;
using UnityEngine.UIElements;
using UnityPlayer;
using Xunit;

namespace Thronedream.Tests;

// The online side of the game under the player stand-in, from the start, against the server stand-in: sign-in,
// credits, status, top-up, promo codes, an enriched new game and its retry, the community link and quitting.
[Collection("server")]
public class OnlineTests(ServerFixture server)
{
    /// <summary>
    /// The status each test puts back after changing it: the server is available, the minimum
    /// version is low, and there are no messages.
    /// </summary>
    const string Available = """{"MinimumClientVersion":"0.1.0","IsServerAvailable":true,"Messages":[],"News":"Local server stand-in: the game plays without enrichment."}""";
    static readonly HttpClient Http = new() { BaseAddress = new Uri("http://localhost:5087") };

    static bool IsShown(string name) => Player.Shown().Any(e => e.name == name);

    /// <summary>
    /// Each pass runs the player's command `wait 0.1`, and the condition is checked between passes.
    /// After the given real seconds the loop stops without failing, and the assertion that follows
    /// reports the problem.
    /// </summary>
    static void WaitUntil(Func<bool> condition, int seconds = 30)
    {
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(seconds)) Player.Run("wait 0.1");
    }

    /// <summary>
    /// Single throws unless exactly one shown element matches. `under` picks by an ancestor's name
    /// where a name repeats, such as message-label, which appears in several panels.
    /// </summary>
    static T Shown<T>(string name, string under = null) where T : VisualElement =>
        Player.Shown().OfType<T>().Single(e => e.name == name && (under == null || Ancestors(e).Any(a => a.name == under)));

    static IEnumerable<VisualElement> Ancestors(VisualElement e)
    {
        for (var p = e.parent; p != null; p = p.parent) yield return p;
    }

    static string Text(string name, string under = null) => Shown<TextElement>(name, under).text;

    // The program's services, as GameManager joined them at its start.
    static IServiceProvider Services =>
        (IServiceProvider)typeof(GameManager).GetField("ServiceProvider", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    // A call to the server from the player's thread, whose continuations only its frames would run.
    static void Wait(Func<Task> call) => Task.Run(call).GetAwaiter().GetResult();

    /// <summary>
    /// THRONEDREAM_USER_DATA is set before Start, so the player's SetUpFolders uses this test run's
    /// folder. The calling thread's context is saved because Start replaces it. The finally block
    /// quits the player and restores the context even when an assertion throws.
    /// </summary>
    static void Play(Action body)
    {
        Environment.SetEnvironmentVariable("THRONEDREAM_USER_DATA", ModelProvider.UserData);
        var context = SynchronizationContext.Current;
        try
        {
            // Start answers false when GameManager is not in the build.
            Assert.True(Player.Start());
            WaitUntil(() => IsShown("login-button"));
            body();
        }
        finally
        {
            Player.Quit();
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }

    /// <summary>
    /// Sign-in and the credits reply arrive asynchronously, so the wait covers both the front menu
    /// and a label showing exactly this count, rich-text tags included.
    /// </summary>
    static void SignIn(int credits)
    {
        Assert.True(Player.Run("click login-button"));
        WaitUntil(() => IsShown("front-menu-control") && Text("credits-label") == $"Credits: <b>{credits}◆</b>");
        Assert.Equal($"Credits: <b>{credits}◆</b>", Text("credits-label"));
    }

    static void StartNewGame(string theme)
    {
        Assert.True(Player.Run("click new-game-button"));
        Assert.True(Player.Run("set prompt-text-field " + theme));
        Assert.True(Player.Run("click start-button"));
    }

    /// <summary>
    /// The controller keeps its state in a non-public property, so it is read by reflection for the
    /// type checks below.
    /// </summary>
    static object CurrentState
    {
        get
        {
            var controller = Services.GetRequiredService<IControllerService>();
            return controller.GetType().GetProperty("CurrentState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
        }
    }

    /// <summary>
    /// The tests compare this file count before and after a game to see that images were stored.
    /// </summary>
    static int ImageCount => Directory.GetFiles(Services.GetRequiredService<IUserDataParameters>().ImageCacheFolder).Length;

    [Fact]
    public async Task ARefusedSignInShowsItsMessageAndASignInShowsTheCreditsAndTheEstimatedCosts()
    {
        // The fixture's server is stopped and disposed so that the first sign-in is refused.
        await server.Server.StopAsync();
        await server.Server.DisposeAsync();
        try
        {
            Play(() =>
            {
                Assert.True(Player.Run("click login-button"));
                WaitUntil(() => IsShown("message-box-control"));
                Assert.Equal("Failed to sign in. Please try again later.", Text("message-label", "message-box-control"));
                Assert.True(Player.Run("click ok-button"));
                Assert.True(IsShown("login-button"));

                // A new server is built, since the one above was disposed, and the credits are set
                // on it before signing in.
                server.Server = Thronedream.EnrichmentServer.Program.Build("appsettings.json");
                Wait(() => server.Server.StartAsync());
                Wait(() => server.SetCredits(25));
                SignIn(25);

                Assert.True(Player.Run("click new-game-button"));
                Assert.True(Player.Run("set narrative-style-dropdown Balanced"));
                Assert.True(Player.Run("click writer-level-standard-button"));
                Assert.True(Player.Run("click artist-level-standard-button"));
                // The game figure is 32 times the per-turn one: 6 × 32 = 192 and 9 × 32 = 288. The
                // custom breakdown keeps the same ratio, with 2 × 32 = 64.
                Assert.Equal("Typical Credit Costs:    <b>6◆</b> / turn    <b>192◆</b> / game", Text("generation-config-label"));
                Assert.True(Player.Run("set narrative-style-dropdown Full"));
                Assert.Equal("Typical Credit Costs:    <b>9◆</b> / turn    <b>288◆</b> / game", Text("generation-config-label"));
                Assert.True(Player.Run("click writer-level-quick-button"));
                Assert.Equal("Typical Credit Costs:    <b>6◆</b> / turn    <b>192◆</b> / game", Text("generation-config-label"));
                Assert.True(Player.Run("click writer-level-custom-button"));
                Assert.StartsWith("<b>Typical Credit Costs</b>\nby Story Mode\n\nCore: <indent=8em><b>2◆</b> / turn</indent><indent=16em><b>64◆</b> / game</indent>", Text("costs-label"));
                Assert.True(Player.Run("click cancel-button"));
                // Zero means no exception was reported by the player since this Start, including
                // from frames and continuations.
                Assert.Equal(0, Player.ErrorCount);
            });
        }
        finally
        {
            // If the body failed before the restart, the server is rebuilt so that the later tests
            // in the "server" collection find it listening.
            if (!IsListening())
            {
                server.Server = Thronedream.EnrichmentServer.Program.Build("appsettings.json");
                await server.Server.StartAsync();
            }
        }
    }

    /// <summary>
    /// A refused connection surfaces as HttpRequestException and answers false; other exceptions
    /// still propagate.
    /// </summary>
    static bool IsListening()
    {
        try
        {
            return Http.GetAsync("/status.json").GetAwaiter().GetResult().IsSuccessStatusCode;
        }
        catch (HttpRequestException)
        {
            return false;
        }
    }

    [Fact]
    public async Task TheFrontMenuShowsTheNewsAndAClosedMessageIsMarkedRead()
    {
        await server.SetCredits(0);
        await server.SetStatus("""{"MinimumClientVersion":"0.1.0","IsServerAvailable":true,"Messages":["Maintenance tonight"],"News":"A new act"}""");
        try
        {
            Play(() =>
            {
                SignIn(0);
                Assert.Equal("A new act", Text("news-label"));
                WaitUntil(() => IsShown("status-message-control"));
                Assert.Equal("Maintenance tonight", Text("message-label", "status-messages-control"));
                Assert.Equal(["Maintenance tonight"], Services.GetRequiredService<IStatusService>().Messages);

                // Closing the message marks it read: IStatusService then holds no messages, and
                // the front menu stays usable.
                Assert.True(Player.Run("click close-button"));

                Assert.False(IsShown("status-message-control"));
                Assert.Empty(Services.GetRequiredService<IStatusService>().Messages);
                Assert.True(Shown<Button>("new-game-button").enabledSelf);
            });
        }
        finally
        {
            await server.SetStatus(Available);
        }
    }

    [Fact]
    public async Task AClientOlderThanTheMinimumVersionCannotStartLoadOrContinueAGame()
    {
        await server.SetCredits(0);
        // A minimum version of 99.0.0 is above the client's, so IsClientUpdated is false and
        // starting, loading and continuing are disabled.
        await server.SetStatus("""{"MinimumClientVersion":"99.0.0","IsServerAvailable":true,"Messages":["Please update the game"],"News":""}""");
        try
        {
            Play(() =>
            {
                SignIn(0);
                WaitUntil(() => IsShown("status-message-control"));
                var front = ((IShellControl)Services.GetRequiredService<FrontMenuControl>()).Root;

                Assert.False(Services.GetRequiredService<IStatusService>().IsClientUpdated);
                Assert.False(front.Q<Button>("new-game-button").enabledSelf);
                Assert.False(front.Q<Button>("load-game-button").enabledSelf);
                Assert.False(front.Q<Button>("continue-game-button").enabledSelf);
                // The disabled button is clicked anyway, and the front menu must stay with the
                // news hidden.
                Assert.True(Player.Run("click new-game-button"));
                Assert.True(IsShown("front-menu-control"));
                Assert.False(IsShown("news-container"));
            });
        }
        finally
        {
            await server.SetStatus(Available);
        }
    }

    [Fact]
    public async Task TheServerBecomingUnavailableHidesTheGameAndDisablesNewLoadAndContinue()
    {
        await server.SetCredits(500);
        await server.SetStatus("""{"MinimumClientVersion":"0.1.0","IsServerAvailable":true,"Messages":["Maintenance tonight"],"News":""}""");
        try
        {
            Play(() =>
            {
                SignIn(500);
                WaitUntil(() => IsShown("status-message-control"));
                Assert.True(Player.Run("click close-button"));
                StartNewGame("a river kingdom");
                WaitUntil(() => IsShown("game-control"));
                Assert.True(IsShown("game-control"));

                // The call is started through Wait, since a continuation awaited on this thread
                // would only run in the player's frames.
                Wait(() => server.SetStatus("""{"MinimumClientVersion":"0.1.0","IsServerAvailable":false,"Messages":["Maintenance tonight","The server is down for maintenance"],"News":""}"""));
                // The status is read again a minute after the last reading; a message read before is not shown again.
                WaitUntil(() => !IsShown("game-control"), 90);

                Assert.False(IsShown("game-control"));
                Assert.True(IsShown("front-menu-control"));
                // Only the new message shows, since "Maintenance tonight" was closed before the
                // game started.
                Assert.Equal("The server is down for maintenance", Text("message-label", "status-messages-control"));
                Assert.Equal(["The server is down for maintenance"], Services.GetRequiredService<IStatusService>().Messages);
                Assert.False(Shown<Button>("new-game-button").enabledSelf);
                Assert.False(Shown<Button>("load-game-button").enabledSelf);
                Assert.False(Shown<Button>("continue-game-button").enabledSelf);
            });
        }
        finally
        {
            await server.SetStatus(Available);
        }
    }

    [Fact]
    public async Task TopUpOpensTheCheckoutAndTheRefundPolicyAndTheCreditsStayAsTheyWere()
    {
        await server.SetCredits(7);
        // The player's opener, stubs/Desktop/xdg-open, records each address it is handed.
        var opened = Path.Combine(ModelProvider.UserData, "opened.log");
        // Deleting the log first leaves only this test's addresses in it, so the wait below can
        // count exactly two lines.
        File.Delete(opened);
        Play(() =>
        {
            SignIn(7);
            Assert.True(Player.Run("click topup-button"));
            Assert.StartsWith("A game on the default settings consumes an average of <b>3◆</b> per turn", Text("info-label"));
            Assert.True(Player.Run("click refund-policy-button"));
            // Time.time at the purchase click; the top-up menu's private check time must move past
            // it.
            var clicked = Time.time;
            Assert.True(Player.Run("click pack-purchase-button"));
            // The refund policy is opened first and the checkout second, the order asserted below.
            WaitUntil(() => IsShown("front-menu-control") && File.Exists(opened) && File.ReadAllLines(opened).Length == 2);

            Assert.Equal(["http://localhost:5087/refund-policy", "http://localhost:5087/checkout/0"], File.ReadAllLines(opened));
            // The top-up menu asks for the credits again within 30 seconds of a purchase: nothing was paid.
            Assert.True(Player.Run("wait 35"));
            var topup = Services.GetRequiredService<TopupMenuControl>();
            // The private check time is read by reflection to show that a credits check ran after
            // the click, while the shown credits stay at 7.
            Assert.True((float)typeof(TopupMenuControl).GetField("LastAvailableCreditsCheckTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(topup) > clicked);
            Assert.Equal("Credits: <b>7◆</b>", Text("credits-label"));
            Assert.Equal(0, Player.ErrorCount);
        });
    }

    [Fact]
    public async Task APromoCodeIsRefusedAndAnEmptyOneIsAskedFor()
    {
        await server.SetCredits(7);
        Play(() =>
        {
            SignIn(7);
            Assert.True(Player.Run("click topup-button"));
            Assert.True(Player.Run("click promo-button"));
            Assert.True(IsShown("promo-code-menu-control"));

            // Inside the promo menu the same button name submits the code, so a click with an
            // empty field asks for one.
            Assert.True(Player.Run("click promo-button"));
            Assert.Equal("Please enter a promo code.", Text("message-label", "message-box-control"));
            Assert.True(Player.Run("click ok-button"));

            Assert.True(Player.Run("set code-textfield WELCOME100"));
            Assert.True(Player.Run("click promo-button"));
            WaitUntil(() => IsShown("message-box-control"));
            Assert.Equal("Failed to redeem promo code. The promo code may not have been entered correctly, or it may already have been redeemed.",
                Text("message-label", "message-box-control"));
            Assert.True(Player.Run("click ok-button"));
            Assert.True(IsShown("promo-code-menu-control"));
            Assert.Equal("Credits: <b>7◆</b>", Text("credits-label"));
            Assert.Equal(0, Player.ErrorCount);
        });
    }

    [Fact]
    public async Task AnEnrichedNewGameWithoutCreditsEndsOutOfCreditsBackOnTheNewGameMenu()
    {
        await server.SetCredits(0);
        Play(() =>
        {
            SignIn(0);
            StartNewGame("a river kingdom");
            // Both are awaited because the message and the New Game buttons return only after the
            // generation has failed.
            WaitUntil(() => IsShown("status-message-control") && IsShown("start-button"));

            Assert.Equal("Out of credits", Text("message-label", "status-messages-control"));
            // "generation-error" is what NewGameControl.Show is given to show its buttons again, not a panel.
            Assert.True(IsShown("new-game-control"));
            Assert.True(IsShown("start-button"));
            Assert.True(IsShown("cancel-button"));
            Assert.False(IsShown("generating-spinner"));
            Assert.False(IsShown("game-control"));
            // After the failure the controller holds no game state, and the credits stay at 0.
            Assert.Null(Services.GetRequiredService<IControllerService>().GameState);
            Assert.Equal("Credits: <b>0◆</b>", Text("credits-label"));
        });
    }

    [Fact]
    public async Task AnEnrichedNewGameIsGeneratedAndAFailedOperationIsRetried()
    {
        await server.SetCredits(500);
        Play(() =>
        {
            SignIn(500);
            var credits = new List<int>();
            // Each credits update is recorded, so the last one can be compared with the 500 the
            // test began with.
            Services.GetRequiredService<IUserService>().OnAvailableCreditsUpdated += credits.Add;
            var images = ImageCount;
            StartNewGame("a river kingdom");
            WaitUntil(() => IsShown("intro-text-label") && Text("intro-text-label") != "");

            Assert.Equal("INTRODUCTION", Text("window-title-label", "intro-window-control"));
            Assert.Equal("Our story's protagonist is The Ruler of A River Kingdom. A ruler whose story begins with: a river kingdom", Text("player-description-label"));
            Assert.Equal("The Ruler of A River Kingdom takes the throne. a river kingdom", Text("intro-text-label"));
            Assert.True(ImageCount > images);

            // The next operation fails on every attempt the client makes: the game waits to be retried.
            Wait(() => Http.PostAsync("/test/fail-next", new StringContent("""{"Status":503,"Count":3}""", Encoding.UTF8, "application/json")));
            Assert.True(Player.Run("click primary-action-button"));
            var controller = Services.GetRequiredService<IControllerService>();
            // The controller's private state shows that the game is waiting in RetryActionState
            // rather than failing.
            WaitUntil(() => CurrentState is RetryActionState);
            Assert.IsType<RetryActionState>(CurrentState);
            WaitUntil(() => IsShown("primary-action-button"));
            Assert.StartsWith("The server is currently unavailable. Please try again later.", Text("message-label", "status-messages-control"));

            // Clicking again retries the operation, and this time it goes through to the draft
            // selection.
            Assert.True(Player.Run("click primary-action-button"));
            WaitUntil(() => controller.GameState?.Step == GameStep.PlayerDraftSelection);
            Assert.Equal(0, Player.ErrorCount);

            var state = controller.GameState;
            Assert.Equal(GameStep.PlayerDraftSelection, state.Step);
            Assert.Equal("The Ruler of A River Kingdom must hold the throne in a river kingdom.", state.Act.NarrativeGoal);
            Assert.All(state.Hand, id => Assert.EndsWith("of The Ruler of A River Kingdom", state.CardList[id].Name));
            // The in-game label shows the bare count, so the wait ends once it matches the last
            // update received.
            WaitUntil(() => Text("credits-label", "game-control") == $"{credits[^1]}◆");
            Assert.Equal($"{credits[^1]}◆", Text("credits-label", "game-control"));
            Assert.True(credits[^1] < 500);
        });
    }

    [Fact]
    public async Task RunningOutOfCreditsInAGameWaitsForARetryAfterATopUp()
    {
        // Five credits run out during generation, so the game stops in RetryActionState with a
        // RETRY button.
        await server.SetCredits(5);
        Play(() =>
        {
            SignIn(5);
            StartNewGame("a river kingdom");
            WaitUntil(() => CurrentState is RetryActionState && IsShown("primary-action-button"));

            Assert.Equal("RETRY", Text("primary-action-button"));
            Assert.Equal("Out of credits", Text("message-label", "status-messages-control"));
            Assert.Equal("0◆", Text("credits-label", "game-control"));

            // Going to the top-up menu and back through Continue must keep the retry state.
            Assert.True(Player.Run("click topup-button"));
            Assert.False(IsShown("game-control"));
            Assert.True(IsShown("topup-menu-control"));
            Assert.True(Player.Run("click back-button"));
            Assert.True(Player.Run("click continue-game-button"));
            WaitUntil(() => IsShown("game-control"));
            Assert.IsType<RetryActionState>(CurrentState);

            // With credits raised on the server, the retry now generates the introduction.
            Wait(() => server.SetCredits(500));
            Assert.True(Player.Run("click primary-action-button"));
            WaitUntil(() => IsShown("intro-text-label") && Text("intro-text-label") != "");
            Assert.Equal("The Ruler of A River Kingdom takes the throne. a river kingdom", Text("intro-text-label"));
            // The client takes a rise in the credits only from an unknown count or above 1000 (a top-up): 0 stays shown.
            Assert.Equal("0◆", Text("credits-label", "game-control"));
            Assert.Equal(0, Player.ErrorCount);
        });
    }

    [Fact]
    public async Task TheCommunityLinkOpensThroughTheApplicationAndExitQuits()
    {
        await server.SetCredits(0);
        Play(() =>
        {
            SignIn(0);
            Assert.True(Player.Run("click discord-button"));
            // The link goes through Application, not the desktop opener, so it is read from
            // LastOpenedUrl instead of opened.log.
            Assert.Equal("https://community.example/invite", Application.LastOpenedUrl);

            Assert.True(Player.Run("click exit-button"));
            // Exit only marks the application as quitting; Play's finally block still runs
            // Player.Quit.
            Assert.True(Application.IsQuitting);
        });
    }

    // The whole enriched game, through the client and the model's services as the program joins them: every
    // generate-/enrich- operation goes through EnrichmentClient, which keeps each answer in its cache.
    [Fact]
    public async Task AnEnrichedGameIsGeneratedThroughTheClientToItsEnd()
    {
        // The credits are large enough for a whole enriched game.
        await server.SetCredits(100000);
        var provider = ModelProvider.Build();
        var folders = provider.GetRequiredService<IUserDataParameters>();
        // This test signs in through the service directly, without the player.
        await provider.GetRequiredService<IClientAuthenticationService>().SignInAsync();
        var credits = new List<int>();
        provider.GetRequiredService<IUserService>().OnAvailableCreditsUpdated += credits.Add;
        // The API cache persists in the shared user folder, so each operation's count is taken
        // before the game and the asserts require it to rise.
        var before = Operations(folders);
        var images = Directory.GetFiles(folders.ImageCacheFolder).Length;
        var play = new PlayThrough(provider);

        var state = await play.Game.StartNewGameAsync(11, 2, true, "a marsh kingdom", Telmetra.Thronedream.Core.NarrativeLevel.Full);
        // `_ => false` never stops the game early; the asserts then expect it to have reached
        // GameEnded within the 5000 limit.
        state = await play.PlayUntil(state, _ => false, 5000);

        Assert.Equal(GameStep.GameEnded, state.Step);
        Assert.Equal("The Ruler of A Marsh Kingdom", state.PCName);
        // The end-game event text joins a title and a body with "||".
        Assert.Equal($"The end of {state.PCName}'s reign||So ends the story of {state.PCName} in a marsh kingdom.", state.Event.Text);
        Assert.True(File.Exists(folders.GetImageFilePath(state.Event.ImageID)));
        var after = Operations(folders);
        foreach (var operation in new[] { "generate-initial-position", "generate-intro", "enrich-initial-position", "generate-act-overview", "generate-act-details",
                     "enrich-planning-cards", "enrich-threat-card", "enrich-event", "update-summary-plan", "enrich-end-game-event" })
            Assert.True(after.GetValueOrDefault(operation) > before.GetValueOrDefault(operation), operation);
        Assert.True(Directory.GetFiles(folders.ImageCacheFolder).Length > images);
        Assert.True(credits[^1] < 100000);
    }

    // The end of an enriched game through the controller: a game played through the client to its end-game step is
    // saved, loaded under the player, and its end-game event generated and shown.
    [Fact]
    public async Task TheEndOfAnEnrichedGameIsShownThroughTheController()
    {
        await server.SetCredits(100000);
        var provider = ModelProvider.Build();
        var folders = provider.GetRequiredService<IUserDataParameters>();
        await provider.GetRequiredService<IClientAuthenticationService>().SignInAsync();
        var play = new PlayThrough(provider);
        var state = await play.Game.StartNewGameAsync(12, 2, true, "a hill kingdom", Telmetra.Thronedream.Core.NarrativeLevel.Full);
        state = await play.PlayUntil(state, s => s.Step is GameStep.WonGameEventGeneration or GameStep.LostGameEventGeneration, 5000);
        // This game is expected to reach the lost-game step.
        Assert.Equal(GameStep.LostGameEventGeneration, state.Step);
        // Saving under the name "The end" in the saves folder puts it in the player's load menu.
        await play.Game.Save(state, new Telmetra.Thronedream.Main.SavedGameStore(folders).GetSaveFilePath("The end"), false);
        // The credits are reset to 100 so that SignIn(100) below matches the label.
        await server.SetCredits(100);

        Play(() =>
        {
            SignIn(100);
            Assert.True(Player.Run("click load-game-button"));
            // The first shown element named "label" is the save's entry, which begins with its
            // name and a newline.
            Assert.StartsWith("The end\n", Player.Shown().OfType<TextElement>().First(e => e.name == "label").text);
            Assert.True(Player.Run("click load-button"));
            // Loading resumes at LostGameEventGeneration; the controller then generates the
            // end-game event and moves the game to GameEnded.
            WaitUntil(() => CurrentState is EndGameEventState && IsShown("event-window-control"));

            Assert.IsType<EndGameEventState>(CurrentState);
            Assert.Equal(GameStep.GameEnded, Services.GetRequiredService<IControllerService>().GameState.Step);
            Assert.Contains(Player.Shown().OfType<TextElement>(), e => e.text.Contains("The end of The Ruler of A Hill Kingdom's reign"));
            Assert.Equal("Game Over", Text("primary-action-label"));
            Assert.Equal(0, Player.ErrorCount);
        });
    }

    /// <summary>
    /// Counts the rows of the client's SQLite API cache for each operation. Each operation is keyed
    /// by the last '/' segment of its URL, and the result is empty when the cache file does not
    /// exist yet.
    /// </summary>
    static Dictionary<string, int> Operations(IUserDataParameters folders)
    {
        var counts = new Dictionary<string, int>();
        if (!File.Exists(folders.APICacheDBFilePath)) return counts;
        using var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={folders.APICacheDBFilePath}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT operationURL, COUNT(*) FROM operations GROUP BY operationURL";
        using var reader = command.ExecuteReader();
        while (reader.Read()) counts[reader.GetString(0).Split('/')[^1]] = reader.GetInt32(1);
        return counts;
    }
}
