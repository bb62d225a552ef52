/*
 * Base for recorded game changes, holding the game state as it stood right after the change, set
 * once when constructed.
 */
using Telmetra.Thronedream.Model;

namespace Telmetra.Thronedream.Model.StateChanges
{
    public abstract class StateChange : IStateChange
    {
        public GameState PostChangeState { get; private set; }

        public StateChange(GameState postChangeState)
        {
            this.PostChangeState = postChangeState;
        }
    }
}
