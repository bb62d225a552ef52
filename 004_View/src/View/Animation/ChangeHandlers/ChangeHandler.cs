using System;
using System.Threading.Tasks;
using System.Collections.Immutable;
using Telmetra.Thronedream.ViewModel.StateChanges;

namespace Telmetra.Thronedream.View.Animation
{
    /// <summary>
    /// Handle takes the base change type, so an implementation receiving a type outside
    /// HandledTypes must reject it itself.
    /// </summary>
    interface IChangeHandler
    {
        /// <summary>
        /// Array of all types of state changes that are handled by this handler.
        /// </summary>
        ImmutableArray<Type> HandledTypes { get; }

        /// <summary>
        /// Method to handle the changed state and play the necessary animations.
        /// </summary>
        /// <param name="stateChange">The changed state.</param>
        Task Handle(IViewStateChange stateChange);
    }
}
