/*
 * Records a state change made by a resource adjustment, holding the resulting state and the
 * resource amount that changed.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.StateChanges;

namespace Telmetra.Thronedream.Model.Resources.Effects
{
    public class ResourcesModifiedStateChange : StateChange
    {
        /// <summary>
        /// The amount that was applied, kept next to the post-change state.
        /// </summary>
        public readonly ResourceAmount ResourceChange;

        public ResourcesModifiedStateChange(GameState postChangeState, ResourceAmount resourceChange) : base(postChangeState)
        {
            ResourceChange = resourceChange;
        }
    }
}
