using System.Threading.Tasks;
using Telmetra.Thronedream.ViewModel.StateChanges;

namespace Telmetra.Thronedream.View.Animation
{
    /// <summary>
    /// Routes each state change to a handler and completes when that handler's task completes.
    /// </summary>
    interface IChangeHandlerService
    {
        /// <summary>
        /// Handles the given state changes, awaiting the return of the handlers.
        /// </summary>
        Task Handle(IViewStateChange stateChange);
    }
}
