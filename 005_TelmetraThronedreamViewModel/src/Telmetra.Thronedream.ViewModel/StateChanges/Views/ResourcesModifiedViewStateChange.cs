/*
 * Carries a changed resource amount; base defaults leave pause off and the lists empty.
 */
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class ResourcesModifiedViewStateChange : ViewStateChange
    {
        public readonly ResourceAmount ResourceAmount;

        public ResourcesModifiedViewStateChange(ResourceAmount resourceAmount)
        {
            ResourceAmount = resourceAmount;
        }
    }
}
