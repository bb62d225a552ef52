/*
 * Runs the enrichment server in-process for the test collection and drives the model's client
 * services against it. Before each check, a test posts the credit balance or status document it
 * needs to the server's /test endpoints. ServerFixture builds and starts the server once, and
 * xUnit hands that one instance to every class in the "server" collection, which also keeps those
 * classes from running in parallel. Balance and status persist between tests, so each test sets
 * its own, and the status test puts the defaults back. Each test builds a fresh provider from
 * ModelProvider and resolves only the services it checks.
 */
using System.Collections.Immutable;
using System.Net.Http;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Enrichment.Status;
using Xunit;

namespace Thronedream.Tests;

// The server stand-in, started by the tests at the address appsettings.json names.
public sealed class ServerFixture : IAsyncLifetime
{
    public WebApplication Server;
    /// <summary>
    /// Used only by SetCredits and SetStatus, which post to the server's /test endpoints.
    /// </summary>
    readonly HttpClient Http = new() { BaseAddress = new Uri("http://localhost:5087") };

    public async Task InitializeAsync()
    {
        // Build returns the application unstarted. StartAsync must finish before any test posts to
        // it, and xUnit makes sure of that by awaiting InitializeAsync before the first test.
        Server = Thronedream.EnrichmentServer.Program.Build("appsettings.json");
        await Server.StartAsync();
    }

    public async Task DisposeAsync() => await Server.StopAsync();

    /// <summary>
    /// Sends the balance as a plain-text body, e.g. "40". EnsureSuccessStatusCode throws if the
    /// server refuses it, so a test never goes on against the previous balance.
    /// </summary>
    public async Task SetCredits(int credits) =>
        (await Http.PostAsync("/test/credits", new StringContent(credits.ToString()))).EnsureSuccessStatusCode();

    public async Task SetStatus(string json) =>
        (await Http.PostAsync("/test/status", new StringContent(json, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
}

/// <summary>
/// This name ties the definition to the [Collection("server")] attributes on the test classes; with
/// a different name they would not get the fixture.
/// </summary>
[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture>;

[Collection("server")]
public class ServerTests(ServerFixture server)
{
    /// <summary>
    /// Every client call in these tests passes this same turn, including the repeated end-game call
    /// in the cache test.
    /// </summary>
    static readonly SessionTurn Turn = new("test-session", 1);

    /// <summary>
    /// A new instance is built on each call, so the repeated request gets an equal but separate
    /// object. Its ruler name is the one the expected ending title is built around.
    /// </summary>
    static GameStateCore StateCore() =>
        new(NarrativeLevel.Full, "Queen Ysolde", "A young queen", new Setting("A river kingdom", false, [], [], [], default, SettingVisualCategory.AncientMedieval),
            "", 3, [], [], [], 12, 2.5, 3.0, null, null, 1, 1, ActProgress.Early, ActTimeLeft.Plenty, GameStatus.Won, 0);

    [Fact]
    public async Task SigningInReadsTheUsersCredits()
    {
        await server.SetCredits(0);
        var provider = ModelProvider.Build();
        var auth = provider.GetRequiredService<IClientAuthenticationService>();
        var user = provider.GetRequiredService<IUserService>();
        var seen = new List<int>();
        // Subscribed before signing in, so every notification is recorded in order.
        user.OnAvailableCreditsUpdated += seen.Add;

        await auth.SignInAsync();
        await user.UpdateAvailableCreditsAsync(true);

        Assert.True(auth.IsSignedIn);
        // Two notifications are expected: -1 first, then the server's balance of 0 after the
        // forced update.
        Assert.Equal([-1, 0], seen);
    }

    [Fact]
    public async Task AnOperationWithoutCreditsEndsOutOfCredits()
    {
        await server.SetCredits(0);
        var provider = ModelProvider.Build();
        var client = provider.GetRequiredService<IEnrichmentClient>();
        var status = provider.GetRequiredService<IStatusService>();

        // No sign-in happens in this test. The refusal comes back as an
        // EnrichmentOperationException whose inner exception carries the server's message.
        var error = await Assert.ThrowsAsync<EnrichmentOperationException>(() => client.GetInitialPositionAsync(Turn, "a river kingdom", NarrativeLevel.Full, false));

        Assert.Contains("Out of credits", error.InnerException.Message);
        // The status service keeps the same text among its messages, so the failure is recorded
        // there as well.
        Assert.Contains("Out of credits", status.Messages);
    }

    [Fact]
    public async Task OperationsReturnContentAndARepeatedOneIsAnsweredFromTheCache()
    {
        await server.SetCredits(40);
        var provider = ModelProvider.Build();
        var client = provider.GetRequiredService<IEnrichmentClient>();
        var user = provider.GetRequiredService<IUserService>();
        var credits = new List<int>();
        user.OnAvailableCreditsUpdated += credits.Add;
        await provider.GetRequiredService<IClientAuthenticationService>().SignInAsync();
        await user.UpdateAvailableCreditsAsync(true);

        var position = await client.GetInitialPositionAsync(Turn, "a river kingdom at war", NarrativeLevel.Full, false);
        var ending = await client.EnrichEndGameEventAsync(Turn, StateCore(), true);
        // The same turn and an equal state: the answer must carry the first call's image URL and,
        // judging by the credit list below, cost nothing.
        var again = await client.EnrichEndGameEventAsync(Turn, StateCore(), true);
        var image = await client.DownloadImageAsync(ending.ImageURL);

        Assert.Equal("The Ruler of A River Kingdom", position.Name);
        Assert.Equal("a river kingdom at war", position.Setting.Description);
        Assert.Equal("The end of Queen Ysolde's reign", ending.Title);
        Assert.Equal(ending.ImageURL, again.ImageURL);
        // Read in order: -1 before the first read, 40 after the forced update, 35 after the
        // initial position, 33 after the first ending. There is no fifth entry, so neither the
        // cached repeat nor the image download changed the balance.
        Assert.Equal([-1, 40, 35, 33], credits);
        // The downloaded image must exist at the path that IUserDataParameters derives from the
        // value DownloadImageAsync returned.
        Assert.True(File.Exists(provider.GetRequiredService<Telmetra.Thronedream.Model.IUserDataParameters>().GetImageFilePath(image)));
    }

    [Fact]
    public async Task AClientOlderThanTheMinimumVersionIsNotUpdated()
    {
        // A minimum version of 99.0.0 is above the client's own, so the status must report the
        // client as not updated.
        await server.SetStatus("""{"MinimumClientVersion":"99.0.0","IsServerAvailable":false,"Messages":["Maintenance tonight"],"News":"A new act"}""");
        try
        {
            var status = ModelProvider.Build().GetRequiredService<IStatusService>();
            var alerted = new TaskCompletionSource();
            // Subscribed before Initialize, so an alert raised during it is not missed.
            // TrySetResult makes any further alert harmless.
            status.StatusAlert += () => alerted.TrySetResult();
            status.Initialize();
            // WaitAsync throws a TimeoutException if no alert arrives within 20 seconds, which
            // fails the test.
            await alerted.Task.WaitAsync(TimeSpan.FromSeconds(20));

            Assert.False(status.IsClientUpdated);
            Assert.False(status.IsServerAvailable);
            Assert.Equal("A new act", status.News);
            Assert.Equal(["Maintenance tonight"], status.Messages);
        }
        finally
        {
            // Restores an available server with a low minimum version even when an assertion
            // failed, because the fixture and its status are shared with the other tests.
            await server.SetStatus("""{"MinimumClientVersion":"0.1.0","IsServerAvailable":true,"Messages":[],"News":""}""");
        }
    }
}
