/*
 * Runs the model alone through ModelProvider. It starts games without enrichment and advances them
 * with StepAction until the game waits on the player. It then checks that a game saves and reloads
 * equal, and that a save marked with an older version is upgraded on load. StepToDecision and
 * Decisions are internal so that other tests can reuse them.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Actions;
using Telmetra.Thronedream.Utility;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;

namespace Thronedream.Tests;

public class ModelTests(ITestOutputHelper output)
{
    /// <summary>
    /// These are the steps at which the game waits for a choice; StepToDecision stops at the first
    /// of them.
    /// </summary>
    internal static readonly GameStep[] Decisions = [GameStep.PlayerDraftSelection, GameStep.PlayerEventOutcomeSelection, GameStep.PlayerActionPhase, GameStep.PlayerTargetSelection, GameStep.ThreatCombatDamageDistribution, GameStep.PlayerCombatDamageDistributionAndEndTurnChecks];

    internal static async Task<GameState> StepToDecision(IGameService game, GameState state)
    {
        // The loop is capped at 200 steps, so a game that never reaches a decision returns the
        // step it stopped at; only the caller's assertion catches it.
        for (var i = 0; i < 200 && !Decisions.Contains(state.Step); i++)
            state = await game.ExecuteAsync(state, new StepAction());
        return state;
    }

    [Fact]
    public async Task ANewGameWithoutEnrichmentReachesThePlayersFirstDecision()
    {
        var provider = ModelProvider.Build();
        var game = provider.GetRequiredService<IGameService>();
        // False and null start the game without enrichment and without a theme.
        var state = await game.StartNewGameAsync(7, 2, false, null, NarrativeLevel.Full);
        state = await StepToDecision(game, state);
        output.WriteLine($"{state.Step} turn {state.NumTurn} hand {state.Hand.Count} cards {state.CardList.Count}");
        Assert.Contains(state.Step, Decisions);
    }

    [Fact]
    public async Task ASavedGameLoadsBackEqual()
    {
        var provider = ModelProvider.Build();
        var game = provider.GetRequiredService<IGameService>();
        var json = provider.GetRequiredService<IJsonService>();
        var state = await StepToDecision(game, await game.StartNewGameAsync(3, 2, false, null, NarrativeLevel.Full));
        var path = Path.Combine(ModelProvider.UserData, "saves-test", "game.json");

        // The game is saved twice so the second save finds an existing file and leaves
        // game_(prev).json beside it, which is checked at the end.
        await game.Save(state, path, false);
        await game.Save(state, path, false);
        var loaded = await game.LoadAsync(path, false);

        // The loaded game is compared with the state after StripImageData, not with the state as
        // played; both are serialized by the same IJsonService.
        var stripped = provider.GetRequiredService<Telmetra.Thronedream.Model.Persistence.IImagePersistence>().StripImageData(state);
        Assert.Equal(json.Serialize(stripped), json.Serialize(loaded));
        Assert.True(File.Exists(Path.Combine(ModelProvider.UserData, "saves-test", "game_(prev).json")));
    }

    [Fact]
    public async Task AnOlderSaveLoadsThroughItsVersionHandler()
    {
        var provider = ModelProvider.Build();
        var game = provider.GetRequiredService<IGameService>();
        var state = await StepToDecision(game, await game.StartNewGameAsync(3, 2, false, null, NarrativeLevel.Full));
        var path = Path.Combine(ModelProvider.UserData, "old-save.json");
        await game.Save(state, path, false);
        var old = JObject.Parse(File.ReadAllText(path));
        // Version 0.33.0 and the removal of Act and ThreatTurn from every object carrying NumTurn
        // give the shape that the handler for that version must upgrade.
        old["Version"] = "0.33.0";
        foreach (var saved in old.DescendantsAndSelf().OfType<JObject>().Where(o => o.ContainsKey("NumTurn")).ToList())
        {
            saved.Remove("Act");
            saved.Remove("ThreatTurn");
        }
        File.WriteAllText(path, old.ToString());

        var loaded = await game.LoadAsync(path, false);

        // The handler fills in a default narrative goal and takes ThreatTurn from NumTurn.
        Assert.Equal("Expand your power and influence", loaded.Act.NarrativeGoal);
        Assert.Equal(state.NumTurn, loaded.ThreatTurn);
        Assert.Equal(state.CardList.Count, loaded.CardList.Count);
    }
}
