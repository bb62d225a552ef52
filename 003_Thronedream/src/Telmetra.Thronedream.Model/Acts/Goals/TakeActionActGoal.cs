/*
 * Defines a goal tied to one card, identified by its ID. The card is looked up fresh from
 * ICardService on each call. Its name supplies the goal text. Its progress is judged by how much
 * of the card's dominant resource the player holds compared with the card's cost in that resource.
 * The goal counts as met when the card's zone is anything other than BusyQueue.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Telmetra.Thronedream.Model.Acts.Goals
{
    internal class TakeActionActGoal : IActGoal
    {
        public double ThreatValueIncreaseMultiplier { get; private set; }
        public int CompletionThreatTurnsDelta { get; private set; }

        /// <summary>
        /// Card lookups on every call go through this ID, so it must identify a card that GetCard
        /// can resolve in the given state.
        /// </summary>
        public int CardID { get; private set; }

        public TakeActionActGoal(double threatValueIncreaseMultiplier, int completionThreatTurnsDelta, int cardID)
        {
            ThreatValueIncreaseMultiplier = threatValueIncreaseMultiplier;
            CompletionThreatTurnsDelta = completionThreatTurnsDelta;
            CardID = cardID;
        }

        public string GetText(IServiceProvider serviceProvider, GameState state)
        {
            ICardService cardService = serviceProvider.GetRequiredService<ICardService>();
            Card card = cardService.GetCard(state, CardID);
            return "Play <b>" + card.Name + "</b>";
        }
        public string? GetClarificationText(IServiceProvider serviceProvider, GameState state)
        {
            return default;
        }

        /// <summary>
        /// The bands use 75% and 50% of the cost in the dominant resource. For a cost of 8, holding
        /// 6 or more returns InDanger, holding 4 or 5 returns InProgress, and holding less returns
        /// InBeginning. With a cost of 0, any non-negative amount returns InDanger.
        /// </summary>
        public ActProgress GetActProgress(IServiceProvider serviceProvider, GameState state)
        {
            ICardService cardService = serviceProvider.GetRequiredService<ICardService>();
            Card card = cardService.GetCard(state, CardID);

            int requiredAmountOfCost = card.Cost.GetAmount(card.Cost.DominantResource);
            int currentAmountOfResource = state.Resources.GetAmount(card.Cost.DominantResource);

            if (currentAmountOfResource >= (0.75 * requiredAmountOfCost))
            {
                return ActProgress.InDanger;
            }
            else if (currentAmountOfResource >= (0.50 * requiredAmountOfCost))
            {
                return ActProgress.InProgress;
            }
            else
            {
                return ActProgress.InBeginning;
            }
        }

        public bool IsGoalConditionMet(IServiceProvider serviceProvider, GameState state)
        {
            ICardService cardService = serviceProvider.GetRequiredService<ICardService>();
            Card card = cardService.GetCard(state, CardID);
            // Any zone other than BusyQueue satisfies the goal, including zones that the card may
            // already be in when the goal is created.
            return card.Zone != CardZone.BusyQueue;
        }
    }
}
