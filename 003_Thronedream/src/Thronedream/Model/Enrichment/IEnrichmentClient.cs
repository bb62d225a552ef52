using System.Collections.Immutable;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;

namespace Telmetra.Thronedream.Model.Enrichment;

/// <summary>An enrichment client that augments the game state with assets and narrative content.</summary>
public interface IEnrichmentClient
{
    /// <summary>Triggered when the estimated client API costs and credit consumption is updated.</summary>
    event Action? EstimatedCostsUpdated;
    
    /// <summary>Returns the last estimated API cost estimates.</summary>
    IReadOnlyList<EstimatedCost> EstimatedCosts { get; }
    
    /// <summary>Updates the cost estimates client-side (for the player).</summary>
    Task UpdateEstimatedCostsAsync();

    /// <summary>Generates the initial position and threat selection.</summary>
    Task<InitialPosition> GetInitialPositionAsync(SessionTurn sessionTurn, string prompt, NarrativeLevel narrativeLevel, bool allowCachedResponse);

    /// <summary>Generates the initial exposition text.</summary>
    /// <remarks>Often returns mock text because its latency isn't worth the impact on player experience.</remarks>
    Task<StoryIntro> GetStoryIntroAsync(SessionTurn sessionTurn, GameStateCore stateCore, string prompt, bool allowCachedResponse);

    /// <summary>Generates an overview of an act.</summary>
    Task<ActOverview> GenerateActOverviewAsync(SessionTurn sessionTurn, GameStateCore stateCore, bool allowCachedResponse);

    /// <summary>Generates details of characters, locations, and the act.</summary>
    Task<ActDetails> GenerateActDetailsAsync(SessionTurn sessionTurn, GameStateCore stateCore, bool allowCachedResponse);

    /// <summary>Generates names and descriptions for planning cards that fit a standard template but require differentiation.</summary>
    Task<EnrichedPlanningCards> EnrichPlanningCardsAsync(SessionTurn sessionTurn, GameStateCore stateCore, ImmutableArray<CardCore> cardCores, bool allowCachedResponse);
    
    /// <summary>Generates narrative elements of the threat card.</summary>
    Task<EnrichedThreatCard> EnrichThreatCardAsync(SessionTurn sessionTurn, GameStateCore stateCore, CardCore cardCore, bool isPivotal, bool allowCachedResponse);

    /// <summary>Generates narrative elements of the initial position and expositional text.</summary>
    Task<EnrichedInitialPosition> EnrichInitialPositionAsync(SessionTurn sessionTurn, GameStateCore stateCore, CardCore cardCore, string firstActTransitionText, bool allowCachedResponse);

    /// <summary>Generates a set of text changes the player should see in the narrative content originating within a state change from an event.</summary> 
    Task<EnrichedEventDetails> EnrichEventAsync(SessionTurn sessionTurn, GameStateCore stateCore, EventCore eventCore, bool allowCachedResponse);
    
    /// <summary>Generates the card text in the narrative content origintaing within a state change from an event.</summary>
    Task<EnrichedEventCards> EnrichEventCardsAsync(SessionTurn sessionTurn, GameStateCore stateCore, EventCore eventCore, bool allowCachedResponse);

    /// <summary>Generates a summary of the history to date to be referenced from then on rather than supplying the raw history.</summary> 
    Task<SummaryAndPlan> UpdateSummaryAndPlanAsync(SessionTurn sessionTurn, GameStateCore stateCore, bool allowCachedResponse);
    
    /// <summary>Generates the text of a win or lose event.</summary>
    Task<EnrichedEndGameEventDetails> EnrichEndGameEventAsync(SessionTurn sessionTurn, GameStateCore stateCore, bool allowCachedResponse);
    
    /// <summary>Downloads an image and returns the local file name</summary>
    Task<string> DownloadImageAsync(string url);
}
