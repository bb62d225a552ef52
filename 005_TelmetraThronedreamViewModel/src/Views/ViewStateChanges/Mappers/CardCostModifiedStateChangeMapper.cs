/*
 * Copies a model cost change's amount and card ID into a view change one for one, with no service
 * lookups. The generic base fills HandledTypes.
 */
using Telmetra.Thronedream.Model.Cards.Effects;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Mappers
{
    internal class CardCostModifiedStateChangeMapper : StateChangeMapper<CardCostModifiedStateChange>
    {
        protected override IViewStateChange MapStateChange(CardCostModifiedStateChange change, StateChangeContext context)
        {
            return new CardCostModifiedViewStateChange(
                change.ResourceAmount, change.CardID);
        }
    }
}
