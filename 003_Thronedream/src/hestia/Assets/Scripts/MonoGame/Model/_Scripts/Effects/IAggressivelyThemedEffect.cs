namespace Telmetra.Thronedream.Model.Effects
{
    /// <summary>
    /// Marks an effect as being "Aggressively Themed"
    /// (i.e. used to prevent two effects which promote different styles of gameplay from occurring on
    /// the same card, and prevent otherwise unlikely/forced scenarios occurring such as such as targetting
    /// level thresholds beyond what the enemy can reach)
    /// </summary>
    internal interface IAggressivelyThemedEffect : IEffect
    {
        /// <summary>
        /// Default implementation. An implementer can override it to opt out per instance while
        /// still carrying the marker.
        /// </summary>
        bool IsAggressivelyThemed()
        {
            return true;
        }

        /// <summary>
        /// False for any effect that does not implement this interface.
        /// </summary>
        public static bool IsAggressivelyThemed(IEffect effect)
        {
            return effect is IAggressivelyThemedEffect ate && ate.IsAggressivelyThemed();
        }
    }
}
