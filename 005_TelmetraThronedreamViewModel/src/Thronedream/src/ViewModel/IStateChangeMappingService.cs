/*
 * Turns one model state change into a view change, given the game state and view state before it
 * and the change that follows.
 */
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.ViewModel.State;
using Telmetra.Thronedream.ViewModel.StateChanges;
using Telmetra.Thronedream.Model.StateChanges;

namespace Telmetra.Thronedream.ViewModel
{
    public interface IStateChangeMappingService
    {
        IViewStateChange MapStateChange(GameState oldState, ViewState oldViewState, IStateChange change, IStateChange nextChange);
    }
}
