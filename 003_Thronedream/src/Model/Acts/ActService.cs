/*
 * Manages acts from start to finish: it builds a new act from an overview, attaches a goal and
 * reward card to it, measures the time left, and settles the end of an act once its goal is met.
 * Goal appliers are indexed by the goal core type they handle, so IncorporateActDetailsAsync picks
 * an applier from the runtime type of the generated goal. A reward card ID of -1 means the act has
 * no reward. When the goal is met, the reward moves to hand, hand cards that depend on a reward
 * card leave play, and the remaining reward cards become player cards.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Resources.Effects;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Utility.ConsoleVariables;

using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Model.Acts
{
	class ActService : IActService
	{
		private readonly IServiceProvider ServiceProvider;

		private readonly IGameParameters GameParameters;

		/// <summary>
		/// Keyed by each applier's ActGoalCoreType; ToFrozenDictionary throws if two appliers
		/// report the same type.
		/// </summary>
		private readonly FrozenDictionary<Type, IActGoalApplier> ActGoalAppliers;

		/// <summary>
		/// Used only on the enriched path, to download the reward card image.
		/// </summary>
		private readonly IEnrichmentClient EnrichmentClient;

		private readonly ICardService CardService;

		private readonly Zones.IZoneService ZoneService;

		private readonly IZoneChangingService ZoneChangingService;

		private readonly IThreatService ThreatService;

		public ActService(
			IServiceProvider serviceProvider,
			IGameParameters gameParameters,
			IEnumerable<IActGoalApplier> actGoalAppliers,
			IEnrichmentClient enrichmentClient,
			Model.Cards.ICardService cardService,
			Model.Zones.IZoneService zoneService,
			Model.Zones.IZoneChangingService zoneChangingService,
			Model.Threat.IThreatService threatService,
			RewardMultiplierConsoleVar rewardMultiplier)
		{
			ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));

			GameParameters = gameParameters ?? throw new ArgumentNullException(nameof(gameParameters));

			ActGoalAppliers = actGoalAppliers.ToFrozenDictionary(applier => applier.ActGoalCoreType, applier => applier);

			EnrichmentClient = enrichmentClient;

			CardService = cardService ?? throw new ArgumentNullException(nameof(cardService));

			ZoneService = zoneService ?? throw new ArgumentNullException(nameof(zoneService));

			ZoneChangingService = zoneChangingService ?? throw new ArgumentNullException(nameof(zoneChangingService));

			ThreatService = threatService ?? throw new ArgumentNullException(nameof(threatService));

			RewardMultiplier = rewardMultiplier ?? throw new ArgumentNullException(nameof(rewardMultiplier));
		}

		public bool IsFinalAct(
			Act act)
		{
			// Act numbering starts at 1 (see CreateAct), so act 3 is the last one;
			// GenerateActDetailsTaskHandler gives that act no reward card.
			return act.NumAct == 3;
		}

		public bool IsActGoalAchieved(
			GameState state)
		{
			// An act without a goal condition counts as not achieved.
			return state.Act.GoalCondition?.IsGoalConditionMet(ServiceProvider, state) ?? false;
		}

		public (bool actGoalAchieved, GameState newState) ActGoalAchievedCheck(
			GameState state)
		{
			// Unlike IsActGoalAchieved, this also applies the end-of-act consequences when the
			// goal is met; when it is not met, the state is returned unchanged.
			bool actGoalAchieved = state.Act.GoalCondition?.IsGoalConditionMet(ServiceProvider, state) ?? false;
			if (actGoalAchieved)
			{
				// Threat is adjusted first, before any cards move.
				state = ThreatService.EndOfActThreatValueChange(state);

				// Look for cards that the player reaches in reward, or that are dependent on those.
				// They'll be removed from play...

				// Reward cards...
				if (state.Act.RewardCardID != -1)
				{
					// Reached only when the act has a reward; -1 is the no-reward sentinel written
					// by CreateAct and IncorporateActDetailsAsync.
					var rewardCard = CardService.GetCard(state, state.Act.RewardCardID);
					state = ZoneChangingService.MoveCardToHand(state, rewardCard).State;
				}

				// Ensure cards that depend on any acquired reward cards...
				var holdingZoneCardIDs = state.Hand;
				for (int holdingZoneCardIndex = 0; holdingZoneCardIndex < holdingZoneCardIDs.Count; ++holdingZoneCardIndex)
				{
					int holdingZoneCardID = holdingZoneCardIDs[holdingZoneCardIndex];
					var holdingZoneCard = CardService.GetCard(state, holdingZoneCardID);
					// A negative DependencyID means the card depends on nothing.
					if (holdingZoneCard.DependencyID >= 0)
					{
						var dependencyCard = CardService.GetCard(state, holdingZoneCard.DependencyID);
						// Only cards whose dependency came from a reward are removed, and only if
						// the zone service allows the move.
						if (dependencyCard.CardSource == CardSource.Reward
							&& ZoneChangingService.CanMoveCardToOutOfPlay(state, holdingZoneCard))
						{
							state = ZoneChangingService.MoveCardToOutOfPlay(state, holdingZoneCard).State;
						}
					}
				}

				// Change everything still in play and hand to being player cards...
				var cardsInPlayAndHand = ZoneService.GetCardsInPlayAndHand(state);
				for (int cardIndex = 0; cardIndex < cardsInPlayAndHand.Length; ++cardIndex)
				{
					var card = cardsInPlayAndHand[cardIndex];
					// Reward cards still in play or in hand keep their place but become player
					// cards, so the dependency check above no longer matches them.
					if (card.CardSource == CardSource.Reward)
					{
						card = card.WithCardSource(CardSource.Player);
						state = CardService.Update(state, card);
					}
				}
			}

			return (actGoalAchieved, state);
		}

		public ActTimeLeft GetTimeLeftInAct(
			GameState state)
		{
			// With no act, the result is Low.
			if (state.Act == null)
			{
				return ActTimeLeft.Low;
			}

			// The count includes the current turn: with NumEndTurn 10 and NumTurn 8 it is 3,
			// Critical; at NumTurn 4 it is 7, Moderate; at NumTurn 3 it is 8, Low.
			var numTurnsLeft = state.Act.NumEndTurn - state.NumTurn + 1;
			if (numTurnsLeft <= 3)
			{
				return ActTimeLeft.Critical;
			}
			if (numTurnsLeft <= 7)
			{
				return ActTimeLeft.Moderate;
			}
			return ActTimeLeft.Low;
		}

		public Act CreateAct(
			GameState state,
			ActOverview actOverview)
		{
			// A state with no act yet starts at act 1; otherwise the number follows the current
			// act.
			int numAct = state.Act == null ? 1 : state.Act.NumAct + 1;

			// Some continuity between acts, this is outside the Act constructor to take advantage of model parameters data...
			int num_turns;
			if (numAct == 1)
			{
				num_turns = GameParameters.NumFirstActTurns;
			}
			else
			{
				// Later acts get the minimum length plus the turns left unused in the previous
				// act, capped at the maximum. Example: min 5, max 8, previous act on turns 1 to
				// 10, current turn 6: 6 turns passed of 10 planned, 5 + 10 - 6 = 9, capped to 8,
				// so the new act runs from turn 6 to 13.
				var numTurnsPassed = state.NumTurn - state.Act.NumStartTurn + 1;
				var previousActNumTurns = state.Act.NumEndTurn - state.Act.NumStartTurn + 1;
				num_turns = Math.Min(GameParameters.NumMaxNonFirstActTurns, GameParameters.NumMinNonFirstActTurns + previousActNumTurns - numTurnsPassed);
			}

			// The new act starts on the current turn and its end turn is inclusive; the reward
			// card ID starts at -1 until IncorporateActDetailsAsync sets it.
			return new Act(
				numAct,
				state.NumTurn,
				state.NumTurn + num_turns - 1,
				actOverview.NarrativeGoal,
				actOverview.IntroTitle,
				actOverview.IntroText,
				actOverview.IntroImageURL,
				null,
				-1);
		}

		public async Task<GameState> IncorporateActDetailsAsync(
			GameState state,
			ActDetails actDetails)
		{
			// Throws KeyNotFoundException if no applier is registered for the runtime type of the
			// goal core.
			var applier = ActGoalAppliers[actDetails.Goal.GetType()];
			Card rewardCard;
			if (state.IsEnriched)
			{
				// Both tasks start before either is awaited, so goal application and the image
				// download run at the same time.
				var applyGoalTask = applier.ApplyGoalAsync(state, actDetails.Goal, actDetails.WithWinConstraint);
				var getRewardCardTask = actDetails.RewardCard == null ? Task.FromResult<Card>(null) : Task.Run(() => GetRewardCardAsync(actDetails.RewardCard));

				state = await applyGoalTask;
				rewardCard = await getRewardCardTask;
			}
			else
			{
				state = applier.ApplyGoalUnenriched(state, actDetails.Goal, actDetails.WithWinConstraint);
				// Unenriched reward cards get a null image ID because nothing is downloaded.
				rewardCard = actDetails.RewardCard == null ? null : GetRewardCard(actDetails.RewardCard, null);
			}
			if (rewardCard == null)
			{
				state = state.WithAct(state.Act.WithRewardCardID(-1));
			}
			else
			{
				// Each resource is starting generation times the multiplier times the act number;
				// e.g. Gold generation 2, multiplier 1, act 2 gives 4 Gold.
				rewardCard = rewardCard.WithEffects(
					new List<IEffect>()
					{
						new ResourceEffect(Resource.Gold, GameParameters.StartingResourceGeneration.Gold * RewardMultiplier.Value * state.Act.NumAct, 0.0), // Instant effect
						new ResourceEffect(Resource.Supplies, GameParameters.StartingResourceGeneration.Supplies * RewardMultiplier.Value * state.Act.NumAct, 0.0), // Instant effect
						new ResourceEffect(Resource.Influence, GameParameters.StartingResourceGeneration.Influence * RewardMultiplier.Value * state.Act.NumAct, 0.0) // Instant effect
					}.ToImmutableArray());
				(state, rewardCard) = CardService.EnsureCardHasIdentifier(state, rewardCard);
				// The ID is read from the card returned by EnsureCardHasIdentifier, since the card
				// was built with ID -1.
				state = state.WithAct(state.Act.WithRewardCardID(rewardCard.ID));
			}

			return state;
		}

		private async Task<Card> GetRewardCardAsync(
			EnrichedCardDetails rewardCardDetails)
		{
			var imageID = await EnrichmentClient.DownloadImageAsync(rewardCardDetails.ImageUrl);

			return GetRewardCard(rewardCardDetails, imageID);
		}

		private static Card GetRewardCard(
			EnrichedCardDetails rewardCardDetails,
			string imageID)
		{
			// The card starts with ID -1 and the Reward source; IncorporateActDetailsAsync passes
			// it through EnsureCardHasIdentifier before recording its ID.
			var rewardCard = new Card(-1, CardSource.Reward, CardType.Location, true, ResourceAmount.Free, ImmutableArray<IEffect>.Empty, 0, 0, 0);

			return rewardCard.WithName(rewardCardDetails.Name).WithFlavourText(rewardCardDetails.FlavourText).WithImageID(imageID);
		}

		/// <summary>
		/// Defaults to 1; its Value scales the reward resource effects.
		/// </summary>
		[ConsoleVar("Act_RewardMultiplier", 1, description: "Defines the reward provided to the player, which is the starting amount of resource generation multiplied by this value multiplied by the act number.")]
		public class RewardMultiplierConsoleVar : ConsoleVariableInt
		{
			public RewardMultiplierConsoleVar() {}
		}
		private readonly RewardMultiplierConsoleVar RewardMultiplier;
	}
}
