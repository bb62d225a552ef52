namespace Telmetra.Thronedream.Model.Effects
{
    /// <summary>
    /// Marks an effect as being "Anti-Aggressively Themed"
    /// (i.e. used to prevent two effects which promote different styles of gameplay from occurring on
    /// the same card)
    /// </summary>
    internal interface IAntiAggressivelyThemedEffect : IEffect
    {
        /// <summary>
        /// Default implementation that an implementer can override to opt out per instance.
        /// </summary>
        bool IsAntiAggressivelyThemed()
        {
            return true;
        }

        /// <summary>
        /// False for any effect that does not implement this interface.
        /// </summary>
        public static bool IsAntiAggressivelyThemed(IEffect effect)
        {
            return effect is IAntiAggressivelyThemedEffect aate && aate.IsAntiAggressivelyThemed();
        }
    }
}
