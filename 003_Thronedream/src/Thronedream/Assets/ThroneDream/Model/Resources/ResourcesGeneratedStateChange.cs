/*
 * Records one resource generation pass. The base class keeps the game state after the resources
 * were added, and this class adds the list of effects that contributed.
 */
using Telmetra.Thronedream.Model.StateChanges;
using System.Collections.Generic;

namespace Telmetra.Thronedream.Model.Resources
{
    public class ResourcesGeneratedStateChange : StateChange
    {
        public readonly IReadOnlyList<ResourceEffectTriggerResult> TriggeredEffects;

        public ResourcesGeneratedStateChange(GameState postChangeState, IReadOnlyList<ResourceEffectTriggerResult> triggeredEffects) : base(postChangeState)
        {
            this.TriggeredEffects = triggeredEffects;
        }
    }
}
