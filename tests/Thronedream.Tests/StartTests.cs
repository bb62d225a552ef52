/*
 * Launches the game through the test player, waits for the login menu and clicks sign-in. It then
 * checks the front menu's buttons, news text and credit label before clicking exit. The user-data
 * variable is set before the start, and the current synchronization context is put back after
 * quitting, so the game reads the tests' folder and later tests run under their own context. The
 * polling helper advances the player in 0.1-second waits while it checks a condition.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UIElements;
using UnityPlayer;
using Xunit;

namespace Thronedream.Tests;

// GameManager started under the player stand-in, as a user starts the game, against the server stand-in.
[Collection("server")]
public class StartTests(ServerFixture server)
{
    static bool IsShown(string name) => Player.Shown().Any(e => e.name == name);

    /// <summary>
    /// Gives up after 30 seconds without failing; the assertions that follow catch a condition that
    /// never became true.
    /// </summary>
    static void WaitUntil(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(30)) Player.Run("wait 0.1");
    }

    static string Text(string name) => Player.Shown().OfType<TextElement>().Single(e => e.name == name).text;

    [Fact]
    public void TheGameStartsAtTheLoginMenuSignsInToTheFrontMenuAndExits()
    {
        // The test is synchronous, so the credit reset is waited on directly. A balance of 0 is
        // what the credit label is later expected to show.
        server.SetCredits(0).GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("THRONEDREAM_USER_DATA", ModelProvider.UserData);
        var context = SynchronizationContext.Current;
        try
        {
            Assert.True(Player.Start());
            WaitUntil(() => IsShown("login-menu-control"));

            Assert.True(IsShown("login-button"));
            Assert.False(IsShown("front-menu-control"));

            Assert.True(Player.Run("click login-button"));
            // Signing in is done once the news label is shown and the credit label has been filled
            // in; the label may appear before its text does.
            WaitUntil(() => IsShown("news-label") && Text("credits-label").StartsWith("Credits:"));

            Assert.False(IsShown("login-menu-control"));
            Assert.True(IsShown("new-game-button"));
            Assert.True(IsShown("load-game-button"));
            Assert.True(IsShown("options-button"));
            Assert.Equal("Local server stand-in: the game plays without enrichment.", Text("news-label"));
            Assert.Equal("Credits: <b>0◆</b>", Text("credits-label"));

            Assert.True(Player.Run("click exit-button"));
            // Clicking exit must put the application into its quitting state, with no errors
            // logged on the way.
            Assert.True(Application.IsQuitting);
            Assert.Equal(0, Player.ErrorCount);
        }
        finally
        {
            Player.Quit();
            // Player.Quit runs first, then the context saved before the start is restored, even
            // when an assertion failed.
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }
}
