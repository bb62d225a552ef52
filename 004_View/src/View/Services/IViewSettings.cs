namespace Telmetra.Thronedream.View
{
    /// <summary>
    /// User-adjustable view settings. SmallEventChangesHandler reads AnimationsCanChangeMapZoom to
    /// choose whether the camera distance is passed on small events.
    /// </summary>
    public interface IViewSettings
    {
        /// <summary>
        /// The size of the UI, as a multiple of the base UI size.
        /// </summary>
        float UISize { get; }

        /// <summary>
        /// Wether the animations that will directly or indirectly require Camera FOV changes are active
        /// </summary>
        bool AnimationsCanChangeMapZoom { get; }
    }
}
