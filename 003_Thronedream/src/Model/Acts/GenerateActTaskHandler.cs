/*
 * Produces the overview for the next act as a task stored on the GameState and, once that task
 * completes, creates the act through ActService. It follows the same start, restart and execute
 * pattern as the act details handler: a minified snapshot is stored with the task, a restart
 * reuses it with the current session ID, and execution clears both. Executing also records the
 * act's transition text in the history and in the story.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Model.Story;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Utility.GameTasks;

using System;
using System.Collections.Immutable;
using System.Net.Http;
using System.Threading.Tasks;
using Telmetra.Thronedream.Core.History;

namespace Telmetra.Thronedream.Model.Acts
{
	class GenerateActTaskHandler : IGenerateActTaskHandler
	{
		private readonly IContextService ContextService;

		private readonly IEnrichmentClient EnrichmentClient;

		private readonly IActService ActService;

		public GenerateActTaskHandler(
			IContextService contextService,
			IEnrichmentClient enrichmentClient,
			IActService actService)
		{
			ContextService = contextService ?? throw new ArgumentNullException(nameof(contextService));

			EnrichmentClient = enrichmentClient ?? throw new ArgumentNullException(nameof(enrichmentClient));

			ActService = actService ?? throw new ArgumentNullException(nameof(actService));
		}

		public GameState StartTask(
			GameState state)
		{
			var minifiedState = state.MinifyForEnrichmentTasks();
			var generateActOverviewTask = GetGenerateActTask(minifiedState, true);
			return state.WithGenerateActOverviewTaskState(minifiedState).WithGenerateActOverviewTask(generateActOverviewTask);
		}

		public GameState RestartTask(
			GameState state,
			bool allowCachedResponse)
		{
			var minifiedState = state.GenerateActOverviewTaskState;
			minifiedState = minifiedState.WithSessionID(state.SessionID);
			var generateActDetailsTaskTask = GetGenerateActTask(minifiedState, allowCachedResponse);
			return state.WithGenerateActOverviewTask(generateActDetailsTaskTask);
		}

		public async Task<GameState> ExecuteTaskAsync(
			GameState state)
		{
			var actOverview = await state.GenerateActOverviewTask;

			// Download the act intro image when running an enriched game...
			string introImageID = state.IsEnriched ? await EnrichmentClient.DownloadImageAsync(actOverview.IntroImageURL) : null;

			// For enriched games the URL field now holds the downloaded image ID; otherwise it is
			// set to null.
			actOverview = actOverview.WithIntroImageURL(introImageID);

			// Create the next act...
			var act = ActService.CreateAct(state, actOverview);

			// The transition text is recorded both as a history element and as a story event.
			return state
				.WithAct(act)
				.WithHistory(state.History.Add(new TextHistoricalElement(1, act.TransitionText)))
				.WithStory(
					state.Story.Add(
						new EventStoryElement(act.TransitionText, act.TransitionImageID, 1, ImmutableArray<int>.Empty, ImmutableArray<int>.Empty)
					)
				)
				.WithGenerateActOverviewTaskState(null).WithGenerateActOverviewTask(null);
		}

		private Task<ActOverview> GetGenerateActTask(GameState state, bool allowCachedResponse)
		{
			if (state.IsEnriched)
			{
				var gameStateCore = ContextService.GetGameStateCore(state);
				return EnrichmentClient.GenerateActOverviewAsync(state.GetSessionTurn(), gameStateCore, allowCachedResponse);
			}
			// Unenriched games get placeholder text numbered for the next act; this path reads
			// state.Act, so an act must already exist.
			return Task.FromResult(new ActOverview($"Narrative Goal for Act {state.Act.NumAct + 1}", $"Act {state.Act.NumAct + 1} Intro", "", null));
		}
	}
}
