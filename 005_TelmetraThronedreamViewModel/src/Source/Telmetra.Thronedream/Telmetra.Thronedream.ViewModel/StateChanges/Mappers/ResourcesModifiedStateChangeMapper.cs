/*
 * Wraps the model's ResourceChange unchanged in a ResourcesModifiedViewStateChange. It needs no
 * services and ignores the context, so every such change yields a view change.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Resources.Effects;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.ViewModel.State;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Mappers
{
    class ResourcesModifiedStateChangeMapper : StateChangeMapper<ResourcesModifiedStateChange>
    {
        protected override IViewStateChange? MapStateChange(ResourcesModifiedStateChange change, StateChangeContext context)
        {
            return new ResourcesModifiedViewStateChange(
                change.ResourceChange
            );
        }
   }
}
