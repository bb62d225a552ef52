/*
 * Runs context summarization as a background task whose progress is stored on GameState. StartTask
 * saves a minified snapshot of the state, starts the summarization task from it with caching
 * allowed, and keeps both the snapshot and the task on the state. RestartTask starts the task
 * again from that saved snapshot. ExecuteTaskAsync awaits the result, adds the summary to the
 * state, sets the trajectory of every player-owned character on the board from the returned plans,
 * and finally clears both task fields. SummaryElementAndPlan is the type of the awaited result.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.History;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Zones;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Model.Enrichment
{
    class SummarizeContextTaskHandler : ISummarizeContextTaskHandler, IGenerativeAsyncTaskHandler
    {
        private readonly IContextSummarizationService ContextSummarizationService;
        private readonly IZoneService ZoneService;
        private readonly ICardService CardService;

        public SummarizeContextTaskHandler(IContextSummarizationService contextSummarizationService, IZoneService zoneService, ICardService cardService)
        {
            ContextSummarizationService = contextSummarizationService ?? throw new ArgumentNullException(nameof(contextSummarizationService));
            ZoneService = zoneService ?? throw new ArgumentNullException(nameof(zoneService));
            CardService = cardService ?? throw new ArgumentNullException(nameof(cardService));
        }

        public GameState StartTask(GameState state)
        {
            // The snapshot is kept on the state so that RestartTask can reissue the task from
            // exactly the same input.
            var taskState = state.MinifyForEnrichmentTasks();
            var task = ContextSummarizationService.GetSummarizeContextTask(taskState, true);
            return state
                .WithSummarizeContextTaskState(taskState)
                .WithSummarizeContextTask(task);
        }

        public GameState RestartTask(GameState state, bool allowCachedResponse)
        {
            GameState taskState = state.SummarizeContextTaskState;
            // Only the session ID is taken from the live state; everything else in the request
            // comes from the stored snapshot.
            taskState = taskState.WithSessionID(state.SessionID);
            // Unlike StartTask, the caller decides whether a cached response may be used.
            var task = ContextSummarizationService.GetSummarizeContextTask(taskState, allowCachedResponse);
            return state.WithSummarizeContextTask(task);
        }

        public async Task<GameState> ExecuteTaskAsync(GameState state)
        {
            // 1. Wait for summary + plan result
            SummaryElementAndPlan result = await state.SummarizeContextTask;

            // 2. Incorporate the summary element
            state = ContextSummarizationService.IncorporateSummary(
                state,
                result.SummaryElement);

            // 3. Update character cards from the character plan
            var characters = ZoneService.GetCards(
                state,
                CardType.Character,
                CardZone.Board,
                CardOwnershipQuery.Player);

            // Board characters with no matching plan fall back to Maintaining. Plans for
            // characters not found on the board are ignored, and if several plans share an ID,
            // FirstOrDefault uses the first one.
            foreach (var characterCard in characters)
            {
                var character = characterCard;
                var plan = result.CharacterPlans.FirstOrDefault(p => p.CharacterID == character.ID);

                if (plan is null)
                {
                    // No plan for this character → fallback
                    character = character.WithCharacterTrajectory(CharacterTrajectory.Maintaining);
                }
                else
                {
                    // Use plan trajectory directly
                    character = character.WithCharacterTrajectory(plan.Trajectory);
                }

                // Each update is written back into state, which is reassigned every iteration, so
                // no character's change is lost; the list being looped over was fetched before the
                // loop began.
                state = CardService.Update(state, character);
            }

            // 4. Reset task + task state
            return state
                .WithSummarizeContextTaskState(null)
                .WithSummarizeContextTask(null);
        }
    }

    /// <summary>
    /// Awaited result of the summarization task: one summary element together with per-character
    /// plans that carry a character ID and a trajectory.
    /// </summary>
    public class SummaryElementAndPlan
    {
        public SummaryElement SummaryElement { get; }
        public ImmutableArray<CharacterPlan> CharacterPlans { get; }

        public SummaryElementAndPlan(SummaryElement summaryElement, ImmutableArray<CharacterPlan> characterPlans)
        {
            SummaryElement = summaryElement;
            CharacterPlans = characterPlans;
        }
    }
}
