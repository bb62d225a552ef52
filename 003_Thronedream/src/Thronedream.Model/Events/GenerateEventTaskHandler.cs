/*
 * Runs event generation as a restartable background task on a minified copy of the game state.
 * StartTask advances the full state's random and stores both the sub-state and the task.
 * RestartTask rebuilds the task from that stored sub-state, and ExecuteTaskAsync awaits it, clears
 * both fields and merges in any event.
 */
using System;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Model.Events
{
    internal class GenerateEventTaskHandler : IGenerateEventTaskHandler, IGenerativeAsyncTaskHandler
    {
        private readonly IEventService EventService;

        public GenerateEventTaskHandler(IEventService eventService)
        {
            this.EventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
        }

        public GameState StartTask(GameState state)
        {
            var subState = state.MinifyForEnrichmentTasks();
            var (task, nextRandom) = EventService.GetGenerateEventTask(subState, subState.Random, true);
            return state.WithRandom(nextRandom).WithGenerateEventTaskState(subState).WithGenerateEventTask(task);
        }

        public GameState RestartTask(GameState state, bool allowCachedResponse)
        {
            var subState = state.GenerateEventTaskState;
            subState = subState.WithSessionID(state.SessionID);
            // The returned random is dropped because StartTask already advanced the full state's
            // random for this task.
            var (task, _) = EventService.GetGenerateEventTask(subState, subState.Random, allowCachedResponse);
            return state.WithGenerateEventTask(task);
        }

        public async Task<GameState> ExecuteTaskAsync(GameState state)
        {
            var ev = await state.GenerateEventTask;
            state = state.WithGenerateEventTaskState(null).WithGenerateEventTask(null);
            if (ev != null)
            {
                state = EventService.IncorporateNewCharacters(state, ev);
                state = state.WithEvent(ev);
                // Recorded only when an event arrives; NegativeEventProbabilityCalculator reads it
                // to block back-to-back negative events.
                state = state.WithWasLastEventNegative(EventService.IsNegativeEvent(ev));
            }
            return state;
        }
    }
}
