/*
 * Forwards a resources-modified change to ResourceAnimation with the change's resource amount,
 * registering the resulting task with the animation service and awaiting it, so Handle completes
 * only when that animation does.
 */
using System.Threading.Tasks;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

namespace Telmetra.Thronedream.View.Animation.ChangeHandlers
{
    internal class ResourcesModifiedChangeHandler : ChangeHandler<ResourcesModifiedViewStateChange>
    {
        private readonly ResourceAnimation ResourceAnimation;

        public ResourcesModifiedChangeHandler(IAnimationService animationService, ResourceAnimation resourceAnimation) : base(animationService)
        {
            this.ResourceAnimation = resourceAnimation;
        }

        public override async Task Handle(ResourcesModifiedViewStateChange stateChange)
        {
            await AnimationService.RegisterAnimation(ResourceAnimation.AnimateResourceModifiedAsync(stateChange.ResourceAmount));
        }
    }
}
