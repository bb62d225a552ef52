using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Xunit;
using Xunit.Abstractions;

namespace Thronedream.Tests;

public class ProbeTests(ITestOutputHelper output)
{
    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    [InlineData(5)]
    [InlineData(6)]
    [InlineData(7)]
    [InlineData(8)]
    [InlineData(9)]
    [InlineData(10)]
    [InlineData(11)]
    [InlineData(12)]
    [InlineData(23)]
    public async Task Probe(int seed)
    {
        var provider = ModelProvider.Build(ModelProvider.NewFolder());
        var play = new PlayThrough(provider);
        var state = await play.Game.StartNewGameAsync(seed, 2, false, null, NarrativeLevel.Full);
        try
        {
            state = await play.PlayUntil(state, s => s.NumTurn > 40);
        }
        finally
        {
            foreach (var line in play.Log.TakeLast(15)) output.WriteLine(line);
            output.WriteLine($"END {state.Step} turn {state.NumTurn} status {state.Status} act {state.Act?.NumAct}");
        }
    }
}
