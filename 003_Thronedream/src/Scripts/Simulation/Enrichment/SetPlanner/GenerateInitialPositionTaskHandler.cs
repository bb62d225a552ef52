/*
 * Builds the game's opening position through a background task stored on GameState. StartTask
 * takes a minified snapshot, asks the card generation service for a task that uses the snapshot's
 * random source, moves the live state on to the returned next random value, and stores the
 * snapshot and the task. RestartTask starts the task again from the snapshot. ExecuteTaskAsync
 * awaits the home location and characters, clears the task fields, and stores the characters. It
 * then gives the home card an identifier, sets the starting resources, records the home card in
 * the story, places it on the board at the home position, and recomputes the mid-game flag.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation;
using Telmetra.Thronedream.Model.Characters;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Story;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Enrichment
{
    class GenerateInitialPositionTaskHandler : IGenerateInitialPositionTaskHandler, IGenerativeAsyncTaskHandler
    {
        private readonly IGameParameters GameParameters;
        private readonly ICardGenerationService CardGenerationService;
        private readonly ICardService CardService;
        private readonly IZoneChangingService ZoneChangingService;
        private readonly IProgressionService ProgressionService;
        private readonly ILocationService LocationService;

        public GenerateInitialPositionTaskHandler(IGameParameters gameParameters, ICardGenerationService cardGenerationService, ICardService cardService, IZoneChangingService zoneChangingService, IProgressionService progressionService, ILocationService locationService)
        {
            GameParameters = gameParameters ?? throw new ArgumentNullException(nameof(gameParameters));
            CardGenerationService = cardGenerationService ?? throw new ArgumentNullException(nameof(cardGenerationService));
            CardService = cardService ?? throw new ArgumentNullException(nameof(cardService));
            ZoneChangingService = zoneChangingService ?? throw new ArgumentNullException(nameof(zoneChangingService));
            ProgressionService = progressionService ?? throw new ArgumentNullException(nameof(progressionService));
            LocationService = locationService ?? throw new ArgumentNullException(nameof(locationService));
        }

        public GameState StartTask(GameState state)
        {
            var stateSnapshot = state.MinifyForEnrichmentTasks();

            (var task, var nextRandom) = CardGenerationService.GetGenerateInitialPositionTask(stateSnapshot, stateSnapshot.Random, true);

            return state.WithRandom(nextRandom)
                .WithGenerateInitialPositionTaskState(stateSnapshot)
                .WithGenerateInitialPositionTask(task);
        }

        public GameState RestartTask(GameState state, bool allowCachedResponse)
        {
            GameState stateSnapshot = state.GenerateInitialPositionTaskState;
            // Only the session ID is refreshed from the live state, so a restarted request
            // otherwise matches the original one.
            stateSnapshot = stateSnapshot.WithSessionID(state.SessionID);

            // The next random value is discarded because StartTask already moved the live state
            // past it; keeping it would advance the random sequence a second time.
            var (task, _) = CardGenerationService.GetGenerateInitialPositionTask(stateSnapshot, stateSnapshot.Random, allowCachedResponse);

            return state.WithGenerateInitialPositionTask(task);
        }

        public async Task<GameState> ExecuteTaskAsync(GameState state)
        {
            (var homeLocation, var characterList) = await state.GenerateInitialPositionTask;

            // The task fields are cleared before the state changes that follow.
            state = state.WithGenerateInitialPositionTask(null)
                .WithGenerateInitialPositionTaskState(null)
                .WithStoryCharacters(characterList.ToImmutableList());

            (state, homeLocation) = CardService.EnsureCardHasIdentifier(state, homeLocation);

            // First throws if no card in CardList is a home location, and takes the earliest one
            // if several are.
            var homeLocationCard = state.CardList.First(c => LocationService.IsHomeLocation(c));

            state = state.WithResources(GameParameters.StartingResources)
                .WithStory(state.Story.Add(new CardPlayedStoryElement(homeLocationCard.ID, -1, 1)));

            // Only the resulting state is kept from the move result.
            state = ZoneChangingService.MoveCardToBoardAtPosition(state, homeLocationCard, GameParameters.HomePosition).State;

            // Run last so that it sees the board with the home location already placed.
            state = ProgressionService.CalculateSetIsInMidGame(state);

            return state;
        }
    }
}
