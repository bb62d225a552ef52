/*
 * Defines the context handed to every mapper, which holds the pre-change game state, the
 * pre-change view state and the following change. It also defines the mapper bases. The generic
 * base records T as its one handled type and casts each incoming change to T before calling the
 * typed overload.
 */
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.StateChanges;
using Telmetra.Thronedream.ViewModel.State;
using System;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.ViewModel.StateChanges
{
    internal class StateChangeContext
    {
        public readonly GameState OldState;
        public readonly ViewState OldViewState;
        public readonly IStateChange NextChange;

        public StateChangeContext(GameState oldState, ViewState oldViewState, IStateChange nextChange)
        {
            OldState = oldState;
            OldViewState = oldViewState;
            NextChange = nextChange;
        }
    }

    internal abstract class StateChangeMapper : IStateChangeMapper
    {
        /// <summary>
        /// Subclasses must set this in their constructor; if it is left unset, it stays a default
        /// ImmutableArray, whose members throw when accessed.
        /// </summary>
        public ImmutableArray<Type> HandledTypes { get; protected set; }

        protected StateChangeMapper() 
        {
        }

        public abstract IViewStateChange MapStateChange(IStateChange change, StateChangeContext context);
    }

    internal abstract class StateChangeMapper<T> : StateChangeMapper
    {
        public StateChangeMapper() : base()
        {
            HandledTypes = ImmutableArray.Create(typeof(T));
        }

        public override IViewStateChange MapStateChange(IStateChange change, StateChangeContext context)
        {
            // This is a direct cast, so a change of another type throws InvalidCastException here
            // rather than mapping to null.
            return MapStateChange((T) change, context);
        }

        protected abstract IViewStateChange MapStateChange(T change, StateChangeContext context);
    }
}
