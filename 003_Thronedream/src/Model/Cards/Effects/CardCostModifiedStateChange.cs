/*
 * Records a card cost change: the game state after the change, the signed resource amount that was
 * applied and the ID of the affected card.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.StateChanges;

namespace Telmetra.Thronedream.Model.Cards.Effects
{
    public class CardCostModifiedStateChange : StateChange
    {
        /// <summary>
        /// This is the signed change that was applied, not the card's new total cost. A negative
        /// amount means a reduction.
        /// </summary>
        public readonly ResourceAmount ResourceAmount;
        public readonly int CardID;

        public CardCostModifiedStateChange(GameState postChangeState, ResourceAmount resourceAmount, int cardID) : base(postChangeState)
        {
            ResourceAmount = resourceAmount;
            CardID = cardID;
        }
    }
}
