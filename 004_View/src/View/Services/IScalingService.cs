using UnityEngine;

namespace Telmetra.Thronedream.View
{
    /// <summary>
    /// The service in charge of scaling all UI elements to adapt for different resolutions.
    /// </summary>
    public interface IScalingService
    {
        /// <summary>
        /// The minimum resolution required for the UI to be displayed correctly
        /// </summary>
        Vector2Int MinimumResolution { get; }

        /// <summary>
        /// The current scale, as determined by the scale factors.
        /// </summary>
        float CurrentScale { get; set; }

        /// <summary>
        /// The maximum scale that can be applied.
        /// </summary>
        float MaxScale { get; }

        /// <summary>
        /// The size of the screen, in reference resolution pixels.
        /// </summary>
        Vector2 LogicalScreen { get; }

        /// <summary>
        /// The mouse position, in reference resolution pixels.
        /// </summary>
        Vector2 LogicalMousePosition { get; }

        /// <summary>
        /// Returns if the minimum resolution has been achieved, either automatically or by user setting.
        /// </summary>
        bool IsMinimumResolutionMet();

        /// <summary>
        /// Calculates the scaled equivalent of a single value from the reference resolution to the screen resolution
        /// </summary>
        /// <param name="value">The value, in reference resolution pixels</param>
        /// <returns>The scaled value, in screen resolution pixels</returns>
        float Scale(float value);

        /// <summary>
        /// Calculates the scaled equivalent of a vector from the reference resolution to the screen resolution
        /// </summary>
        /// <param name="value">The vector, in reference resolution pixels</param>
        /// <returns>The scaled vector, in screen resolution pixels</returns>
        Vector2 Scale(Vector2 value);

        /// <summary>
        /// Calculates the inverse-scaled equivalent of a single value from the reference resolution to the screen resolution
        /// </summary>
        /// <param name="value">The value, in screen resolution pixels</param>
        /// <returns>The inverse-scaled value, in reference resolution pixels</returns>
        float InverseScale(float value);

        /// <summary>
        /// Calculates the inverse-scaled equivalent of a vector from the reference resolution to the screen resolution
        /// </summary>
        /// <param name="value">The vector, in screen resolution pixels</param>
        /// <returns>The inverse-scaled vector, in reference resolution pixels</returns>
        Vector2 InverseScale(Vector2 value);
    }
}
