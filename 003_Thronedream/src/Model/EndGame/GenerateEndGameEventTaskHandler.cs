/*
 * Runs end-game event generation as a task stored on the game state. StartTask launches the task,
 * RestartTask relaunches it from the saved snapshot, and ExecuteTaskAsync awaits it and records
 * the result.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Story;

namespace Telmetra.Thronedream.Model.EndGame
{
	internal class GenerateEndGameEventTaskHandler : IGenerateEndGameEventTaskHandler
	{
		private readonly IEndGameService EndGameService;

		public GenerateEndGameEventTaskHandler(IEndGameService endGameService)
		{
			EndGameService = endGameService ?? throw new System.ArgumentNullException(nameof(endGameService));
		}

		public GameState StartTask(GameState state)
		{
			// The minified snapshot is passed to the task and also saved on the state so that
			// RestartTask can rebuild the request. The first launch allows cached responses.
			var minifiedState = state.MinifyForEnrichmentTasks();
			var task = EndGameService.GetGenerateEndGameEventTask(minifiedState, true);
			return state
				.WithGenerateEndGameEventTaskState(minifiedState)
				.WithGenerateEndGameEventTask(task);
		}

		public GameState RestartTask(GameState state, bool allowCachedResponse)
		{
			var minifiedState = state.GenerateEndGameEventTaskState;
			// The saved snapshot may carry an older session ID, so the current one is set before
			// the request is issued again.
			minifiedState = minifiedState.WithSessionID(state.SessionID);
			var task = EndGameService.GetGenerateEndGameEventTask(minifiedState, allowCachedResponse);
			return state.WithGenerateEndGameEventTask(task);
		}

		public async Task<GameState> ExecuteTaskAsync(GameState state)
		{
			// Awaiting rethrows any failure from the generation task. On success, all enrichment
			// tasks are cleared, the event is set, and its text and image are appended to the
			// story for the current turn.
			var @event = await state.GenerateEndGameEventTask;
			return state
				.WithAllEnrichmentTasksRemoved()
				.WithEvent(@event)
				.WithStory(state.Story.Add(new EventStoryElement(@event.Text, @event.ImageID, state.NumTurn, ImmutableArray<int>.Empty, ImmutableArray<int>.Empty)));
		}
	}
}
