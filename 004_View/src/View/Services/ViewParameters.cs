using UnityEngine;

namespace Telmetra.Thronedream.View
{
    /// <summary>
    /// Interface for View parameters that are purely internal and not configurable by the user
    /// </summary>
    public interface IViewParameters
    {
        /// <summary>
        /// The time after hovering a child control starts before it pulses in overflow size, in seconds.
        /// </summary>
        float HoverReaction_Delay { get; }
        /// <summary>
        /// How much time must have passed with the cursor not moving to start timing tooltip delay, in seconds.
        /// </summary>
        float Tooltip_BaseDelay { get; }
        /// <summary>
        /// How much delay to add to the tooltip timing depending on how fast the mouse is moving, in seconds.
        /// </summary>
        float Tooltip_MouseDeltaDelayFactor { get; }
        /// <summary>
        /// How much time must have passed with the cursor not moving to show the tooltip, in seconds.
        /// </summary>
        float Tooltip_MaxDelayFromMouseMovement { get; }
        /// <summary>
        /// How much extra space exists between the tooltip text and its panel, in UI pixels.
        /// </summary>
        float Tooltip_Text_Padding { get; }
        /// <summary>
        /// The minimum width of a tooltip, in UI pixels
        /// </summary>
        float Tooltip_Text_MinTooltipWidth { get; }
        /// <summary>
        /// Tooltips are resized in multiples of this value, in UI pixels.
        /// </summary>
        float Tooltip_Text_WidthIncrement { get; }

        /// <summary>
        /// The logical width and height of the board.
        /// </summary>
        Vector2Int BoardSize { get; }

        /// <summary>
        /// The angle the camera is rotated around its X axis, even when the angle is updated.
        /// </summary>
        float CameraRotationAroundX { get; }
        /// <summary>
        /// The distance the camera is from its target when the game initially starts, in logical world units.
        /// </summary>
        float StartingCameraDistance { get; }
        /// <summary>
        /// The distance the camera is from its target when animations are played, in logical world units.
        /// </summary>
        float CameraDistanceOnAnimation { get; }
        /// <summary>
        /// The distance the camera is from its target when small event windows are played, in logical world units.
        /// </summary>
        float CameraDistanceOnSmallEvent { get; }
        /// <summary>
        /// The logical raster position where the center of the board is rendered when it should apply small effects
        /// </summary>
        Vector2 BoardViewMidpointRaster { get; }
        /// <summary>
        /// The logical raster rect where the board is rendered when it should apply small effects
        /// </summary>
        Rect BoardViewRectRaster { get; }

        /// <summary>
        /// The size of the TCG cards, from CR80 card standard
        /// </summary>
        Vector2Int CardSize { get; }

        /// <summary>
        /// The supported resolution for the flexible UI logic.
        /// </summary>
        Vector2Int MinimumResolution { get; }

        /// <summary>
        /// Animation tuning values. Unlike the documented members above, they state no unit, so
        /// check the consuming animation before changing one. The suffix tells what each tunes:
        /// Duration, Height, Size or Delay.
        /// </summary>
        float Animation_TokenLeftShuffle_Duration { get; }
        float Animation_TokenArrivingShuffle_Duration { get; }
        /// <summary>
        /// Kept separate from the player-token duration below, so player and non-player token moves
        /// can be timed independently.
        /// </summary>
        float Animation_TokenMovement_Duration { get; }
        float Animation_PlayerTokenMovement_Duration { get; }
        float Animation_CardBeingPlayed_Duration { get; }
        float Animation_CardBeingDiscarded_Duration { get; }
        float Animation_OtherCardsMergingWhenCardIsPlayed_Duration { get; }
        float Animation_OtherCardsMergingWhenCardIsDiscarded_Duration { get; }
        /// <summary>
        /// A height, not a duration, although it sits among the durations.
        /// </summary>
        float Animation_TokenBeingPlayed_Height { get; }
        /// <summary>
        /// Non-player counterpart of Animation_PlayerTokenBeingPlayed_Duration.
        /// </summary>
        float Animation_TokenBeingPlayed_Duration { get; }
        float Animation_PlayerTokenBeingPlayed_Duration { get; }
        float Animation_TokenRemoved_Duration { get; }
        float Animation_TokenLeftShuffleOnTokenRemoval_Duration { get; }
        float Animation_CardBeingAddedToHand_Duration { get; }
        float Animation_OtherCardsMergingWhenCardIsAddedToHand_Duration { get; }
        float Animation_CombatWindowOpening_Duration { get; }
        float Animation_CardBeingAddedToConditions_Duration { get; }
        float Animation_OtherCardsMergingWhenCardIsAddedToConditions_Duration { get; }
        float Animation_GlobalConditionBeingRemoved_Duration { get; }
        float Animation_OtherCardsMergingWhenGlobalConditionIsRemoved_Duration { get; }
        float Animation_ThreatCardBeingAddedToConditions_Duration { get; }
        float Animation_OtherCardsMergingWhenThreatCardIsAddedToConditions_Duration { get; }
        float Animation_BecomeExerted_Duration { get; }
        float Animation_BecomeUnExerted_Duration { get; }
        /// <summary>
        /// These four tune the resource generation animation: overall duration, fade, icon size and
        /// the delay between icons.
        /// </summary>
        float Animation_ResourceBeingGenerated_Duration { get; }
        float Animation_ResourceBeingGenerated_FadeDuration { get; }
        /// <summary>
        /// A size, not a time.
        /// </summary>
        float Animation_ResourceBeingGenerated_IconSize { get; }
        float Animation_ResourceBeingGenerated_SpacingDelay { get; }
        /// <summary>
        /// The floating marker has a fade in, a move and a fade out. MoveFadeOutDelay is a delay
        /// rather than a duration.
        /// </summary>
        float Animation_FloatingMarker_FadeInDuration { get; }
        float Animation_FloatingMarker_MoveDuration { get; }
        float Animation_FloatingMarker_MoveFadeOutDelay { get; }
        float Animation_FloatingMarker_FadeOutDuration { get; }
        float Animation_ConceptCardBeingPicked_Duration { get; }
    }
}
