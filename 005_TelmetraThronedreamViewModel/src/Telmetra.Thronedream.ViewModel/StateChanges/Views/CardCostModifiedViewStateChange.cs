/*
 * Carries a cost change amount and the ID of the card it applies to, copied as is from the model
 * change; pause stays off.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.StateChanges;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class CardCostModifiedViewStateChange : ViewStateChange
    {
        public readonly ResourceAmount ResourceAmount;
        public readonly int CardID;

        public CardCostModifiedViewStateChange(ResourceAmount resourceAmount, int cardID)
        {
            ResourceAmount = resourceAmount;
            CardID = cardID;
        }
    }
}
