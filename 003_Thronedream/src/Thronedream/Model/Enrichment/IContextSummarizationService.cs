using Telmetra.Thronedream.Core.History;

namespace Telmetra.Thronedream.Model.Enrichment;

/// <summary>A summarization service that provides summarization of elided context when the context gets too long.</summary>
internal interface IContextSummarizationService
{
    /// <summary>Returns true if the state needs to be summarized.</summary>
    bool DoesContextNeedSummarization(GameState state);
    
    /// <summary>Returns a task for producing a summary of past history to replace elided details.</summary>
    Task<SummaryElementAndPlan> GetSummarizeContextTask(GameState state, bool allowCachedResponse);

    /// <summary>Incorporates a summary response.</summary>
    GameState IncorporateSummary(GameState state, SummaryElement summary);
}
