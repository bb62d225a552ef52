/*
 * Supplies view tuning values through IViewParameters. Every member except the two board-view
 * members returns a constant, so those values never change at runtime. The two board-view members
 * are recomputed on each read from the current Screen size and the scaling service's current
 * scale, so they follow changes in resolution and UI scale.
 */
using UnityEngine;

using Telmetra.Thronedream.Utility;

namespace Telmetra.Thronedream.View;

	internal class ViewParameters : IViewParameters
	{
		public float HoverReaction_Delay { get => 00.05f; }
		public float Tooltip_BaseDelay { get => 00.40f; }
		public float Tooltip_MouseDeltaDelayFactor { get => 00.01f; }
		public float Tooltip_MaxDelayFromMouseMovement { get => 01.00f; }
		public float Tooltip_Text_Padding { get => 09f; }
		public float Tooltip_Text_MinTooltipWidth { get => 32f; }
		public float Tooltip_Text_WidthIncrement { get => 64f; }

		public Vector2Int BoardSize { get => new(21, 21); }

		public float CameraRotationAroundX { get => 80f; }

		public float StartingCameraDistance { get => 06f; }
		public float CameraDistanceOnAnimation { get => 06f; }
		public float CameraDistanceOnSmallEvent { get => 05f; }

		/// <summary>
		/// Centre of the board view area. x is half the screen width by integer division, so an odd
		/// width of 1921 gives 960. y is the middle of the band between the top inset and the
		/// bottom inset. At 1920x1080 and scale 1, x is 960 and y is (1080 - 350) / 2 + 50 = 415,
		/// which matches the centre of BoardViewRectRaster.
		/// </summary>
		public Vector2 BoardViewMidpointRaster => new Vector2(
			Screen.width / 2,
			(int)((Screen.height - ScalingService.Scale(350f)) / 2 + ScalingService.Scale(50f)));

		/// <summary>
		/// Insets Scale(300) on the left and right and Scale(50) at the top. The bottom inset is
		/// effectively Scale(300), because the height subtracts Scale(350), which already includes
		/// the top inset. At 1920x1080 and scale 1 this gives (300, 50, 1320, 730). At 3840x2160
		/// and scale 2 it gives (600, 100, 2640, 1460). The int casts truncate fractional scaled
		/// sizes.
		/// </summary>
		public Rect BoardViewRectRaster => new Rect(
			(int)ScalingService.Scale(300f),
			(int)ScalingService.Scale(50f),
			Screen.width - (int)(ScalingService.Scale(300f) * 2),
			Screen.height - (int)ScalingService.Scale(350f));

		public Vector2Int CardSize { get => new(200, 280); }

		/// <summary>
		/// Holds the same 1920x1080 as ScalingService.MinimumResolution, which the scaling service
		/// uses for its own resolution check and for MaxScale.
		/// </summary>
		public Vector2Int MinimumResolution { get => new(1920, 1080); }

		public float Animation_TokenLeftShuffle_Duration { get => 0.5f; }
		public float Animation_TokenArrivingShuffle_Duration { get => 0.5f; }
		public float Animation_TokenMovement_Duration { get => 1.5f; }
		public float Animation_PlayerTokenMovement_Duration { get => 0.75f; }
		public float Animation_CardBeingPlayed_Duration { get => 0.2f; }
		public float Animation_CardBeingDiscarded_Duration { get => 0.9f; }
		public float Animation_OtherCardsMergingWhenCardIsPlayed_Duration { get => 0.5f; }
		public float Animation_OtherCardsMergingWhenCardIsDiscarded_Duration { get => 0.5f; }
		public float Animation_TokenBeingPlayed_Height { get => 2f; }
		public float Animation_TokenBeingPlayed_Duration { get => 1.0f; }
		public float Animation_PlayerTokenBeingPlayed_Duration { get => 0.5f; }
		public float Animation_TokenRemoved_Duration { get => 0.5f; }
		public float Animation_TokenLeftShuffleOnTokenRemoval_Duration { get => 0.25f; }
		public float Animation_CardBeingAddedToHand_Duration { get => 0.5f; }
		public float Animation_OtherCardsMergingWhenCardIsAddedToHand_Duration { get => 0.5f; }
		public float Animation_CombatWindowOpening_Duration { get => 0.2f; }
		public float Animation_CardBeingAddedToConditions_Duration { get => 0.5f; }
		public float Animation_OtherCardsMergingWhenCardIsAddedToConditions_Duration { get => 0.5f; }
		public float Animation_GlobalConditionBeingRemoved_Duration { get => 0.25f; }
		public float Animation_OtherCardsMergingWhenGlobalConditionIsRemoved_Duration { get => 0.15f; }
		public float Animation_ThreatCardBeingAddedToConditions_Duration { get => 0.75f; }
		public float Animation_OtherCardsMergingWhenThreatCardIsAddedToConditions_Duration { get => 0.25f; }
		public float Animation_BecomeExerted_Duration { get => 0.25f; }
		public float Animation_BecomeUnExerted_Duration { get => 0.5f; }
		public float Animation_ResourceBeingGenerated_Duration { get => 1.0f; }
		public float Animation_ResourceBeingGenerated_FadeDuration { get => 0.25f; }
		public float Animation_ResourceBeingGenerated_IconSize { get => 24; }
		public float Animation_ResourceBeingGenerated_SpacingDelay { get => 0.075f; }
		public float Animation_FloatingMarker_FadeInDuration { get => 0.1f; }
		public float Animation_FloatingMarker_MoveDuration { get => 1.5f; }
		public float Animation_FloatingMarker_MoveFadeOutDelay { get => 1.2f; }
		public float Animation_FloatingMarker_FadeOutDuration { get => 0.3f; }
		public float Animation_ConceptCardBeingPicked_Duration { get => 0.2f; }

		/// <summary>
		/// Read by the board-view properties on each access, so they reflect the scale at the
		/// moment of the read, not at construction.
		/// </summary>
		private readonly IScalingService ScalingService;

		public ViewParameters(IScalingService scalingService)
		{
			ScalingService = scalingService;
		}
	}
