/*
 * Drafts planning cards through an asynchronous generation task that lives inside the game state.
 * StartTask builds a reduced copy of the state, asks the card generation service for the task and
 * stores the task, the copy, and the advanced random and card-type sequence on the full state.
 * RestartTask rebuilds the task from the saved copy. ExecuteTaskAsync awaits it, passes each
 * result through FixPlanningCard and clears both task fields. StartTask must run first, since the
 * other two dereference the stored fields with the null-forgiving operator.
 */
using Telmetra.Thronedream.Model.Cards.Generation;
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Model.Cards
{
    internal class DraftPlayerCardsTaskHandler : IDraftPlayerCardsTaskHandler, IGenerativeAsyncTaskHandler
    {
        private readonly ICardGenerationService CardGenerationService;

        public DraftPlayerCardsTaskHandler(ICardGenerationService cardGenerationService)
        {
            this.CardGenerationService = cardGenerationService ?? throw new ArgumentNullException(nameof(cardGenerationService));
        }

        public GameState StartTask(GameState state)
        {
            var scaledState = state.MinifyForEnrichmentTasks();
            // The service hands back advanced random and sequence values, and storing them on the
            // full state keeps later draws from repeating the ones used for this request.
            var (generatePlanningCardsTask, random, planningCardTypeSequence) = this.CardGenerationService.GetGeneratePlanningCardsTask(scaledState, scaledState.Random, scaledState.PlanningCardTypeSequence, allowCachedResponse: true);
            return state
                .WithRandom(random)
                .WithPlanningCardTypeSequence(planningCardTypeSequence)
                .WithDraftPlanningCardsTaskState(scaledState)
                .WithDraftPlanningCardsTask(generatePlanningCardsTask);
        }

        public GameState RestartTask(GameState state, bool allowCachedResponse)
        {
            // Reuses the copy saved by StartTask, so a restart sends the same random and sequence
            // inputs as the first request; only the session ID is taken from the current state.
            var scaledState = state.DraftPlanningCardsTaskState!;
            scaledState = scaledState.WithSessionID(state.SessionID);
            // The returned random and sequence are discarded because StartTask already stored the
            // advanced values.
            var (generatePlanningCardsTask, _, _) = this.CardGenerationService.GetGeneratePlanningCardsTask(scaledState, scaledState.Random, scaledState.PlanningCardTypeSequence, allowCachedResponse);
            return state.WithDraftPlanningCardsTask(generatePlanningCardsTask);
        }

        public async Task<GameState> ExecuteTaskAsync(GameState state)
        {
            var draftedCards = await state.DraftPlanningCardsTask!;
            var newDraftedCards = new System.Collections.Generic.List<Card>();
            foreach (var card in draftedCards)
            {
                var fixedCard = this.CardGenerationService.FixPlanningCard(state, card);
                newDraftedCards.Add(fixedCard);
            }

            return state
                .WithDraftPlanningCardsTaskState(null)
                .WithDraftPlanningCardsTask(null)
                .WithDraftedCards(newDraftedCards.ToImmutableList());
        }
    }
}
