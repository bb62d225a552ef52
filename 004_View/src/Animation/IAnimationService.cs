using System;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.View.Animation
{
    /// <summary>
    /// Tracks animation tasks that change handlers register, so callers can tell whether the view
    /// is still animating. Handlers pass each animation Task to RegisterAnimation and await the
    /// Task it returns.
    /// </summary>
    public interface IAnimationService
    {
        /// <summary>
        /// Getter for wether there are any registered animations still running
        /// </summary>
        bool IsAnimating { get; }

        /// <summary>
        /// Event invoked when an animation has started
        /// </summary>
        event Action OnAnimating;

        /// <summary>
        /// Event invoked when no animations are running anymore
        /// </summary>
        event Action OnAnimatingStop;

        /// <summary>
        /// Registers an animation that is still running, allow the status checker
        /// to correctly return if an animation is ongoing or not.
        /// </summary>
        /// <param name="animationTask">The animation task to await</param>
        public Task RegisterAnimation(Task animationTask);

        /// <summary>
        /// Ends all ongoing animations, fulfilling the tasks early.
        /// </summary>
        Task StopAllGracefully();
    }
}
