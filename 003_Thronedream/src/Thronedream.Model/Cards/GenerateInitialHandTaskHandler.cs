/*
 * Generates the starting hand through an asynchronous task kept inside the game state. StartTask
 * reads the hand size and card value range from the game parameters, requests the task on a
 * reduced copy of the state, and stores the task, the copy, and the advanced random and card-type
 * sequence. RestartTask rebuilds the task from the saved copy with the same parameters.
 * ExecuteTaskAsync awaits the cards, moves each into the hand and clears both task fields.
 * StartTask must run before the other two, which read the stored fields without null checks.
 */
using Telmetra.Thronedream.Model.Cards.Generation;
using Telmetra.Thronedream.Model.Zones;
using System;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Model.Cards
{
    internal class GenerateInitialHandTaskHandler : IGenerateInitialHandTaskHandler, IGenerativeAsyncTaskHandler
    {
        private readonly IGameParameters GameParameters;
        private readonly ICardGenerationService CardGenerationService;
        private readonly IZoneChangingService ZoneChangingService;

        public GenerateInitialHandTaskHandler(
            IGameParameters gameParameters,
            ICardGenerationService cardGenerationService,
            IZoneChangingService zoneChangingService)
        {
            this.GameParameters = gameParameters ?? throw new ArgumentNullException(nameof(gameParameters));
            this.CardGenerationService = cardGenerationService ?? throw new ArgumentNullException(nameof(cardGenerationService));
            this.ZoneChangingService = zoneChangingService ?? throw new ArgumentNullException(nameof(zoneChangingService));
        }

        public GameState StartTask(GameState state)
        {
            var scaledState = state.MinifyForEnrichmentTasks();
            var minValue = this.GameParameters.MinCardValueInitialHand;
            var maxValue = this.GameParameters.MaxCardValueInitialHand;
            var numCards = this.GameParameters.NumCardsInitialHand;
            // NumCardsInitialHand sets how many cards are requested, and the min and max values
            // bound each card's value.
            var (generateCardsTask, random, planningCardTypeSequence) = this.CardGenerationService.GetGenerateCardsTask(scaledState, scaledState.Random, scaledState.PlanningCardTypeSequence, numCards, minValue, maxValue, allowCachedResponse: true);
            return state
                .WithRandom(random)
                .WithPlanningCardTypeSequence(planningCardTypeSequence)
                .WithGenerateInitialHandTaskState(scaledState)
                .WithGenerateInitialHandTask(generateCardsTask);
        }

        public GameState RestartTask(GameState state, bool allowCachedResponse)
        {
            var scaledState = state.GenerateInitialHandTaskState!;
            // The saved copy still holds the random and sequence from before StartTask advanced
            // them, so a restart repeats the original request apart from the session ID and the
            // cache flag.
            scaledState = scaledState.WithSessionID(state.SessionID);
            var minValue = this.GameParameters.MinCardValueInitialHand;
            var maxValue = this.GameParameters.MaxCardValueInitialHand;
            var numCards = this.GameParameters.NumCardsInitialHand;
            // The advanced random and sequence are dropped because the full state already holds
            // the ones stored by StartTask.
            var (generateCardsTask, _, _) = this.CardGenerationService.GetGenerateCardsTask(scaledState, scaledState.Random, scaledState.PlanningCardTypeSequence, numCards, minValue, maxValue, allowCachedResponse);
            return state.WithGenerateInitialHandTask(generateCardsTask);
        }

        public async Task<GameState> ExecuteTaskAsync(GameState state)
        {
            var cards = await state.GenerateInitialHandTask!;

            // The state is threaded through each move, so cards enter the hand in generated order
            // and each move sees the hand as changed by the previous ones.
            for (int i = 0; i < cards.Length; i++)
            {
                (state, _) = this.ZoneChangingService.MoveCardToHand(state, cards[i]);
            }

            return state
                .WithGenerateInitialHandTaskState(null)
                .WithGenerateInitialHandTask(null);
        }
    }
}
