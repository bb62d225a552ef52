/*
 * Provides developer shortcuts over the game state: raising the strength of the player's board
 * units, discarding a random card and generating planning cards. Each shortcut delegates to the
 * card, zone, play or generation services. The two state-changing shortcuts return the resulting
 * state, while generation returns only cards.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation;
using Telmetra.Thronedream.Model.Zones;

namespace Telmetra.Thronedream.Model
{
    internal class DebugService : IDebugService
    {
        private readonly IGameParameters GameParameters;
        private readonly ICardService CardService;
        private readonly IZoneService ZoneService;
        private readonly IPlayService PlayService;
        private readonly ICardGenerationService CardGenerationService;

        public DebugService(IGameParameters gameParameters, ICardService cardService, IZoneService zoneService, IPlayService playService, ICardGenerationService cardGenerationService)
        {
            GameParameters = gameParameters ?? throw new ArgumentNullException(nameof(gameParameters));
            CardService = cardService ?? throw new ArgumentNullException(nameof(cardService));
            ZoneService = zoneService ?? throw new ArgumentNullException(nameof(zoneService));
            PlayService = playService ?? throw new ArgumentNullException(nameof(playService));
            CardGenerationService = cardGenerationService ?? throw new ArgumentNullException(nameof(cardGenerationService));
        }

        public GameState AddStrengthToAllFriendlyUnits(GameState state, int amount)
        {
            // The unit list is read once before the loop. Each Update replaces one card by ID, so
            // later iterations are unaffected. A negative amount lowers strength with no floor.
            var units = ZoneService.GetCards(state, CardType.Unit, CardZone.Board, CardOwnershipQuery.Player);
            foreach (var unit in units)
            {
                state = CardService.Update(state, unit.WithStrength(unit.Strength + amount));
            }
            return state;
        }

        public GameState DiscardRandomly(GameState state)
        {
            (state, _) = PlayService.DiscardRandomCard(state);
            return state;
        }

        public async Task<ImmutableArray<Card>> GeneratePlanningCardsAsync(GameState state, int count)
        {
            // Uses the initial-hand value range rather than the current one. The other two
            // returned values are dropped, and no new state goes back to the caller.
            var (task, _, _) = CardGenerationService.GetGenerateCardsTask(state, state.Random, state.PlanningCardTypeSequence, count,
                GameParameters.MinCardValueInitialHand, GameParameters.MaxCardValueInitialHand, true);
            return await task;
        }
    }
}
