/*
 * Starts requests for an act overview and act details. Each request sends the session turn and the
 * core game state that the context service builds. The returned tasks are handed back unawaited,
 * so callers decide when to await them.
 */
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Model.Enrichment;

namespace Telmetra.Thronedream.Model.Acts;

internal class ActGeneration : IActGeneration
{
    private readonly IContextService ContextService;
    private readonly IEnrichmentClient EnrichmentClient;

    public ActGeneration(IContextService contextService, IEnrichmentClient enrichmentClient)
    {
        ContextService = contextService;
        EnrichmentClient = enrichmentClient;
    }

    public Task<ActOverview> GetGenerateActOverviewTask(GameState state)
        => EnrichmentClient.GenerateActOverviewAsync(state.GetSessionTurn(), ContextService.GetGameStateCore(state), true);

    public Task<ActDetails> GetGenerateActDetailsTask(GameState state)
        => EnrichmentClient.GenerateActDetailsAsync(state.GetSessionTurn(), ContextService.GetGameStateCore(state), true);
}
