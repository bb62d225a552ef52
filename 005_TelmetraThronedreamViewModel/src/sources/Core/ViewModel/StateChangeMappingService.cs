/*
 * Turns model state changes into view state changes by handing each change to the mapper
 * registered for its runtime type. The constructor builds the type-to-mapper table once. Each call
 * wraps the old game state, old view state and next change in a context for that mapper.
 */
using System;
using System.Collections.Generic;

using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.StateChanges;
using Telmetra.Thronedream.ViewModel.State;
using Telmetra.Thronedream.ViewModel.StateChanges;

namespace Telmetra.Thronedream.ViewModel
{
    internal class StateChangeMappingService : IStateChangeMappingService
    {
        private readonly Dictionary<Type, IStateChangeMapper> Mappers = new Dictionary<Type, IStateChangeMapper>();

        public StateChangeMappingService(IEnumerable<IStateChangeMapper> mappers)
        {
            foreach (IStateChangeMapper mapper in mappers)
            {
                foreach (Type type in mapper.HandledTypes)
                {
                    // Dictionary.Add throws on a type that is already registered, so two mappers
                    // claiming the same type stop construction.
                    Mappers.Add(type, mapper);
                }
            }
        }

        public IViewStateChange MapStateChange(GameState oldState, ViewState oldViewState, IStateChange change, IStateChange nextChange)
        {
            // The lookup matches the exact runtime type, so a subclass of a handled change finds
            // no mapper unless it is listed itself.
            if (Mappers.TryGetValue(change.GetType(), out var mapper))
            {
                var context = new StateChangeContext(oldState, oldViewState, nextChange);
                return mapper.MapStateChange(change, context);
            }

            // A change with no registered mapper yields null rather than an exception.
            return null;
        }
    }
}
