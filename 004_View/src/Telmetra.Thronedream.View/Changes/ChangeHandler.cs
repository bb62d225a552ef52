/*
 * Base types for handlers that turn view-state changes into animations. The untyped class exposes
 * the accepted change types and the shared animation service. The generic subclass sets that list
 * to just T and sends untyped calls to its typed overload.
 */
using Telmetra.Thronedream.ViewModel.StateChanges;
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.View.Animation;

internal abstract class ChangeHandler : IChangeHandler
{
    public ImmutableArray<Type> HandledTypes { get; protected set; }
    protected readonly IAnimationService AnimationService;

    public abstract Task Handle(IViewStateChange change);

    public ChangeHandler(IAnimationService animationService)
    {
        AnimationService = animationService;
    }
}

/// <summary>
/// Represents an object that can send animations for the ViewState to represent the received <see cref="IViewStateChange"/>.
/// </summary>
internal abstract class ChangeHandler<T> : ChangeHandler where T : IViewStateChange
{
    public ChangeHandler(IAnimationService animationService) : base(animationService)
    {
        HandledTypes = ImmutableArray.Create(typeof(T));
    }

    public abstract Task Handle(T stateChange);

    public override Task Handle(IViewStateChange change)
    {
        // A change that is not a T makes this cast throw InvalidCastException.
        return Handle((T)change);
    }
}
