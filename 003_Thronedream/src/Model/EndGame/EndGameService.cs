/*
 * Decides whether the game has ended at three checkpoints, each returning a flag and the state
 * with a Won, Lost or LostOutOfTurns status set when it has. It also builds the closing event:
 * from the enrichment client when the state is enriched, otherwise a fixed win or loss message.
 * PostThreatPhaseCheck checks for a loss first and then hands over to the same win test that
 * PostActionOrAbilityCheck uses.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Acts;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Zones;

namespace Telmetra.Thronedream.Model.EndGame
{
	interface IEndGameService
	{
		(bool IsEndGame, GameState State) PostThreatPhaseCheck(GameState state);
		(bool IsEndGame, GameState State) PostActionOrAbilityCheck(GameState state);
		(bool IsEndGame, GameState State) EndOfTurnCheck(GameState state);
		Task<Event> GetGenerateEndGameEventTask(GameState state, bool allowCachedResponse);
	}

	class EndGameService : IEndGameService
	{
		private readonly IContextService ContextService;
		private readonly IEnrichmentClient EnrichmentClient;
		private readonly IActService ActService;
		private readonly IZoneService ZoneService;
		private readonly ILocationPillagedDeterminer LocationPillagedDeterminer;

		/// <summary>
		/// ContextService and EnrichmentClient are not null-checked; only the enriched branch of
		/// GetGenerateEndGameEventTask uses them.
		/// </summary>
		public EndGameService(IContextService contextService, IEnrichmentClient enrichmentClient, IActService actService, IZoneService zoneService, ILocationPillagedDeterminer locationPillagedDeterminer)
		{
			ContextService = contextService;
			EnrichmentClient = enrichmentClient;
			ActService = actService ?? throw new System.ArgumentNullException(nameof(actService));
			ZoneService = zoneService ?? throw new System.ArgumentNullException(nameof(zoneService));
			LocationPillagedDeterminer = locationPillagedDeterminer ?? throw new System.ArgumentNullException(nameof(locationPillagedDeterminer));
		}

		public (bool IsEndGame, GameState State) PostThreatPhaseCheck(GameState state)
		{
			// Check for a loss
			var playerStartingLocations = ZoneService.GetCards(state, CardType.Location, CardZone.PlayArea, CardOwnershipQuery.Player);
			// Acts as a flag and is set to 1 at the first player location in the play area that is
			// not pillaged. If every such location is pillaged, or there are none, it stays 0 and
			// the game is lost; otherwise the win check decides.
			var overallRemainingThreat = 0;
			for (int i = 0; i < playerStartingLocations.Length; i++)
			{
				var location = playerStartingLocations[i];
				if (!LocationPillagedDeterminer.IsLocationPillaged(location))
				{
					overallRemainingThreat = 1;
					break;
				}
			}

			if (overallRemainingThreat == 0)
			{
				state = state.WithStatus(GameStatus.Lost);
				return (true, state);
			}
			else
			{
				return PostActionOrAbilityCheck(state);
			}
		}

		/// <summary>
		/// A win needs both conditions: the current act is the final one and its goal is met.
		/// Meeting an earlier act's goal does not end the game.
		/// </summary>
		public (bool IsEndGame, GameState State) PostActionOrAbilityCheck(GameState state)
		{
			// Check for a win
			if (ActService.IsFinalAct(state.Act) && ActService.IsActGoalAchieved(state))
			{
				state = state.WithStatus(GameStatus.Won);
				return (true, state);
			}
			else
			{
				return (false, state);
			}
		}

		public (bool IsEndGame, GameState State) EndOfTurnCheck(GameState state)
		{
			// The goal is evaluated once and reused by both branches, and a win takes priority. A
			// loss from running out of turns happens only when the goal is unmet and the turn
			// counter equals the act's NumEndTurn exactly (NumEndTurn 10 at NumTurn 10). Meeting a
			// non-final act's goal on that turn returns not ended.
			var isActGoalAchieved = ActService.IsActGoalAchieved(state);
			if (ActService.IsFinalAct(state.Act) && isActGoalAchieved)
			{
				state = state.WithStatus(GameStatus.Won);
				return (true, state);
			}
			else if (!isActGoalAchieved && state.Act.NumEndTurn == state.NumTurn)
			{
				state = state.WithStatus(GameStatus.LostOutOfTurns);
				return (true, state);
			}

			return (false, state);
		}

		public async Task<Event> GetGenerateEndGameEventTask(GameState state, bool allowCachedResponse)
		{
			// Enriched states get the title, text and image from the enrichment client, and the
			// title and text are joined with "||" into one event text. Otherwise the step chooses
			// the message: only WonGameEventGeneration gives the win text, and every other step
			// gives the loss text.
			if (state.IsEnriched)
			{
				var gameStateCore = ContextService.GetGameStateCore(state);
				var eventDetails = await EnrichmentClient.EnrichEndGameEventAsync(state.GetSessionTurn(), gameStateCore, allowCachedResponse);

				// Download the image
				var imagePath = await EnrichmentClient.DownloadImageAsync(eventDetails.ImageURL);

				return new Event(isPivotal: true, eventDetails.Title + "||" + eventDetails.Text, imagePath, ImmutableArray<EventOutcome>.Empty);
			}
			else if (state.Step == GameStep.WonGameEventGeneration)
				return new Event(isPivotal: true, "You have won the game!", null, ImmutableArray<EventOutcome>.Empty);
			else
				return new Event(isPivotal: true, "You have lost the game!", null, ImmutableArray<EventOutcome>.Empty);
		}
	}
}
