/*
 * A mapper declares the state change types it handles and turns such a change, given a shared
 * context, into a view change.
 */
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.StateChanges;
using Telmetra.Thronedream.ViewModel.State;
using System;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.ViewModel.StateChanges
{
    internal interface IStateChangeMapper
    {
        ImmutableArray<Type> HandledTypes { get; }

        IViewStateChange MapStateChange(IStateChange change, StateChangeContext context);
    }
}
