/*
 * A state change that carries only the post-change game state, with no details of its own.
 */
using Telmetra.Thronedream.Model;

namespace Telmetra.Thronedream.Model.StateChanges
{
    internal class SyncStateChange : StateChange
    {
        public SyncStateChange(GameState postChangeState) : base(postChangeState)
        {
        }
    }
}
