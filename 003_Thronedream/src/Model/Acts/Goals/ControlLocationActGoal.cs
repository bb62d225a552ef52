/*
 * Defines a goal that is met when the player owns one location card, identified by its ID. Text
 * and progress are worked out on demand from services resolved through the provider. The goal
 * stores only the card ID and two threat-related numbers.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.ActGoals;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Zones.Board;

using Microsoft.Extensions.DependencyInjection;

using System;

namespace Telmetra.Thronedream.Model.Acts.Goals
{
	class ControlLocationActGoal : IActGoal
	{
		public double ThreatValueIncreaseMultiplier { get; private set; }

		public int CompletionThreatTurnsDelta { get; private set; }

		public int LocationCardID { get; private set; }

		public ControlLocationActGoal(
			double threatValueIncreaseMultiplier,
			int completionThreatTurnsDelta,
			int locationCardID)
		{
			ThreatValueIncreaseMultiplier = threatValueIncreaseMultiplier;
			CompletionThreatTurnsDelta = completionThreatTurnsDelta;
			LocationCardID = locationCardID;
		}

		public string GetText(IServiceProvider serviceProvider, GameState state)
		{
			var cardService = serviceProvider.GetRequiredService<ICardService>();
			var card = cardService.GetCard(state, LocationCardID);
			// Returns markup with the card name inside bold tags.
			return "Control <b>" + card.Name + "</b>";
		}

		public string GetClarificationText(IServiceProvider serviceProvider, GameState state)
		{
			return null; // Not needed, have a descriptive name...
		}

		public ActProgress GetActProgress(IServiceProvider serviceProvider, GameState state)
		{
			var cardService = serviceProvider.GetRequiredService<ICardService>();
			var boardService = serviceProvider.GetRequiredService<IBoardService>();
			var card = cardService.GetCard(state, LocationCardID);
			// Progress follows the shortest path length to a player-owned location: 1 is Close, 2
			// is Medium, and any other value, including 0, is Far.
			var pathLength = boardService.GetShortestPathToPlayerOwnedLocationLength(state, card.BoardPosition);
			return pathLength switch
			{
				1 => ActProgress.Close,
				2 => ActProgress.Medium,
				_ => ActProgress.Far,
			};
		}

		/// <summary>
		/// Define whether the goal is achieved.
		/// </summary>
		public bool IsGoalConditionMet(IServiceProvider serviceProvider, GameState state)
		{
			var cardService = serviceProvider.GetRequiredService<ICardService>();
			var card = cardService.GetCard(state, LocationCardID);
			// Ownership is read from the state on each call, so losing the location after taking
			// it makes the goal unmet again.
			return card.IsOwnedByPlayer;
		}
	}
}
