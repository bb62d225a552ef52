using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Actions;
using Xunit;
using Xunit.Abstractions;

namespace Thronedream.Tests;

public class ModelTests(ITestOutputHelper output)
{
    internal static readonly GameStep[] Decisions = [GameStep.PlayerDraftSelection, GameStep.PlayerEventOutcomeSelection, GameStep.PlayerActionPhase, GameStep.PlayerTargetSelection, GameStep.ThreatCombatDamageDistribution, GameStep.PlayerCombatDamageDistributionAndEndTurnChecks];

    internal static async Task<GameState> StepToDecision(IGameService game, GameState state)
    {
        for (var i = 0; i < 200 && !Decisions.Contains(state.Step); i++)
            state = await game.ExecuteAsync(state, new StepAction());
        return state;
    }

    [Fact]
    public async Task ANewGameWithoutEnrichmentReachesThePlayersFirstDecision()
    {
        var provider = ModelProvider.Build();
        var game = provider.GetRequiredService<IGameService>();
        var state = await game.StartNewGameAsync(7, 2, false, null, NarrativeLevel.Full);
        state = await StepToDecision(game, state);
        output.WriteLine($"{state.Step} turn {state.NumTurn} hand {state.Hand.Count} cards {state.CardList.Count}");
        Assert.Contains(state.Step, Decisions);
    }
}
