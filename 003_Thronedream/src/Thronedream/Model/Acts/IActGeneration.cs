/*
 * Declares two steps that are each started from a game state and returned as a task: one produces
 * an act overview and the other produces act details.
 */
using Telmetra.Thronedream.Core.Operations;

namespace Telmetra.Thronedream.Model.Acts;

/// <summary>Encapsulates the act generation process.</summary>
internal interface IActGeneration
{
    Task<ActOverview> GetGenerateActOverviewTask(GameState state);
    Task<ActDetails> GetGenerateActDetailsTask(GameState state);
}
