/*
 * Decides when the turn history should be condensed, asks the enrichment client for a new summary
 * plus character plans, and folds that summary back into the history. DoesContextNeedSummarization
 * gates the work, GetSummarizeContextTask builds the SummaryElement, and IncorporateSummary swaps
 * it in for the elements it covers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.History;

namespace Telmetra.Thronedream.Model.Enrichment
{
    internal class ContextSummarizationService : IContextSummarizationService
    {
        private readonly int NumTurnsToSummarize;
        private readonly IContextService ContextService;
        private readonly IEnrichmentClient EnrichmentClient;

        public ContextSummarizationService(IGameParameters gameParameters, IContextService contextService, IEnrichmentClient enrichmentClient)
        {
            // The cast requires a GameParametersCore; any other implementation throws
            // InvalidCastException.
            NumTurnsToSummarize = ((GameParametersCore)gameParameters).NumTurnsToSummarize;
            ContextService = contextService ?? throw new ArgumentNullException(nameof(contextService));
            EnrichmentClient = enrichmentClient ?? throw new ArgumentNullException(nameof(enrichmentClient));
        }

        public bool DoesContextNeedSummarization(GameState state)
        {
            if (!state.IsEnriched || state.SummarizeContextTask != null)
            {
                return false;
            }

            // Only a SummaryElement at index 0 counts; with none, turns count from 0. Example:
            // summary at turn 5, NumTurnsToSummarize 4, NumTurn 9 gives 4, so true.
            var lastSummarizedTurn = (state.History.FirstOrDefault() as SummaryElement)?.Turn ?? 0;
            return state.NumTurn - lastSummarizedTurn >= NumTurnsToSummarize;
        }

        public async Task<SummaryElementAndPlan> GetSummarizeContextTask(GameState state, bool allowCachedResponse)
        {
            var gameStateCore = ContextService.GetGameStateCore(state);
            var summaryAndPlan = await EnrichmentClient.UpdateSummaryAndPlanAsync(state.GetSessionTurn(), gameStateCore, allowCachedResponse);
            // Records the history length at request time; IncorporateSummary keeps elements beyond
            // that count.
            var summary = new SummaryElement(state.NumTurn, summaryAndPlan.Summary, state.History.Count);
            return new SummaryElementAndPlan(summary, summaryAndPlan.CharacterPlans);
        }

        public GameState IncorporateSummary(GameState state, SummaryElement summary)
        {
            // Min covers a history shorter than the recorded count. Example: count 7 with 10
            // elements removes indexes 0 to 6, keeps 3, then puts the summary first.
            var history = state.History.RemoveRange(0, Math.Min(summary.NumElementsSummarized, state.History.Count)).Insert(0, summary);
            return state.WithHistory(history);
        }
    }
}
