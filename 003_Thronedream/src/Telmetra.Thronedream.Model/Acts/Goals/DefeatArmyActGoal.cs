using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Zones;
using System;

namespace Telmetra.Thronedream.Model.Acts.Goals
{
    /// <summary>
    /// Defeat the threat's army: its leading unit, or every threat unit when there is none to single out.
    /// </summary>
    internal class DefeatArmyActGoal : IActGoal, IDefeatUnitActGoal
    {
        public double ThreatValueIncreaseMultiplier { get; private set; }
        public int CompletionThreatTurnsDelta { get; private set; }
        public int UnitCardID { get; private set; }

        public DefeatArmyActGoal(double threatValueIncreaseMultiplier, int completionThreatTurnsDelta, int unitCardID)
        {
            ThreatValueIncreaseMultiplier = threatValueIncreaseMultiplier;
            CompletionThreatTurnsDelta = completionThreatTurnsDelta;
            UnitCardID = unitCardID;
        }

        public string GetText(IServiceProvider serviceProvider, GameState state)
        {
            if (UnitCardID == -1)
            {
                return $"Defeat all enemy Units ({CountNumThreatUnits(serviceProvider, state)} left)";
            }
            var card = serviceProvider.GetRequiredService<ICardService>().GetCard(state, UnitCardID);
            return "Defeat <b>" + card.Name + "</b>";
        }

        public string? GetClarificationText(IServiceProvider serviceProvider, GameState state)
        {
            return default;
        }

        public ActProgress GetActProgress(IServiceProvider serviceProvider, GameState state)
        {
            if (UnitCardID == -1)
            {
                int numUnits = CountNumThreatUnits(serviceProvider, state);
                return numUnits <= 1 ? ActProgress.InDanger : numUnits <= 3 ? ActProgress.InProgress : ActProgress.InBeginning;
            }
            var card = serviceProvider.GetRequiredService<ICardService>().GetCard(state, UnitCardID);
            if (card.Damage * 2 >= card.Strength)
            {
                return ActProgress.InDanger;
            }
            return card.Damage > 0 ? ActProgress.InProgress : ActProgress.InBeginning;
        }

        public bool IsGoalConditionMet(IServiceProvider serviceProvider, GameState state)
        {
            if (UnitCardID == -1)
            {
                return CountNumThreatUnits(serviceProvider, state) == 0;
            }
            var card = serviceProvider.GetRequiredService<ICardService>().GetCard(state, UnitCardID);
            return card.Zone == CardZone.OutOfPlay;
        }

        private static int CountNumThreatUnits(IServiceProvider serviceProvider, GameState state)
        {
            IZoneService zoneService = serviceProvider.GetRequiredService<IZoneService>();
            return zoneService.GetCards(state, CardType.Unit, CardZone.Board, CardOwnershipQuery.Threat).Length;
        }
    }
}
