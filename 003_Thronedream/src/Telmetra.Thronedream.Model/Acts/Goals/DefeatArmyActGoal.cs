/*
 * A goal that is met when one unit, looked up by card ID, is out of play. Its text and progress
 * are recomputed on every call from the card, fetched through the card service in the service
 * provider. Progress reaches InDanger once the unit's damage is at least half its strength. The
 * goal also carries the threat increase multiplier and completion turn delta its applier chose for
 * the act.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Zones;
using System;

namespace Telmetra.Thronedream.Model.Acts.Goals
{
    /// <summary>
    /// Defeat the threat's army: its leading unit.
    /// </summary>
    internal class DefeatArmyActGoal : IActGoal, IDefeatUnitActGoal
    {
        /// <summary>
        /// Each value is set only in the constructor, since no other code here calls the private
        /// setters.
        /// </summary>
        public double ThreatValueIncreaseMultiplier { get; private set; }
        public int CompletionThreatTurnsDelta { get; private set; }
        /// <summary>
        /// Every method looks up this card ID in the state, so it must name a card the card service
        /// can find.
        /// </summary>
        public int UnitCardID { get; private set; }

        public DefeatArmyActGoal(double threatValueIncreaseMultiplier, int completionThreatTurnsDelta, int unitCardID)
        {
            ThreatValueIncreaseMultiplier = threatValueIncreaseMultiplier;
            CompletionThreatTurnsDelta = completionThreatTurnsDelta;
            UnitCardID = unitCardID;
        }

        public string GetText(IServiceProvider serviceProvider, GameState state)
        {
            var card = serviceProvider.GetRequiredService<ICardService>().GetCard(state, UnitCardID);
            return "Defeat <b>" + card.Name + "</b>";
        }

        public string? GetClarificationText(IServiceProvider serviceProvider, GameState state)
        {
            // There is no clarification text; the default for string? is null.
            return default;
        }

        public ActProgress GetActProgress(IServiceProvider serviceProvider, GameState state)
        {
            var card = serviceProvider.GetRequiredService<ICardService>().GetCard(state, UnitCardID);
            // Doubling the damage avoids integer division. At strength 5, a unit is in danger at
            // damage 3 (6 ≥ 5) but not at 2 (4 < 5). At strength 4, it is in danger at damage 2.
            if (card.Damage * 2 >= card.Strength)
            {
                return ActProgress.InDanger;
            }
            // Any damage below half counts as InProgress, and no damage counts as InBeginning.
            return card.Damage > 0 ? ActProgress.InProgress : ActProgress.InBeginning;
        }

        public bool IsGoalConditionMet(IServiceProvider serviceProvider, GameState state)
        {
            var card = serviceProvider.GetRequiredService<ICardService>().GetCard(state, UnitCardID);
            // Only being out of play counts, so heavy damage alone never meets the goal.
            return card.Zone == CardZone.OutOfPlay;
        }
    }
}
