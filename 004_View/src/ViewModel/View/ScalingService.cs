/*
 * Keeps the UI scale factor on the root document's PanelSettings and converts between screen
 * pixels and scaled logical units. The scale is clamped between 1 and the largest factor at which
 * a 1920x1080 area still fits the screen. LogicalScreen is recomputed whenever the scale is set.
 */
using Microsoft.Extensions.DependencyInjection;

using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View;

internal class ScalingService : IScalingService
	{
		public float CurrentScale
		{
			get => PanelSettings.scale;
			set
			{
				// Clamped to the range from 1 to MaxScale. Below 1920x1080, MaxScale is under 1,
				// so the result is 1.
				PanelSettings.scale = Mathf.Max(1f, Mathf.Min(value, MaxScale));
				LogicalScreen = InverseScale(new Vector2(Screen.width, Screen.height));
			}
		}
		public float MaxScale { get; private set; }

		public Vector2Int MinimumResolution { get; } = new(1920, 1080);

		public Vector2 LogicalScreen { get; private set; }
		public Vector2 LogicalMousePosition => InverseScale((Vector2)Input.mousePosition);

		private readonly PanelSettings PanelSettings;

		public ScalingService(IViewSettings viewSettings, [FromKeyedServices("Root UI Document")] UIDocument uiDocument)
		{
			// Must be assigned first, because InverseScale reads CurrentScale, which reads
			// PanelSettings.
			PanelSettings = uiDocument.panelSettings;
			LogicalScreen = InverseScale(new Vector2(Screen.width, Screen.height));

			// For example, 2560x1440 gives 1.333 on both axes, so MaxScale is 1.333. A 3840x1600
			// screen gives 2 and 1.48, so MaxScale is 1.48.
			var maxScaleX = Screen.width / (float)MinimumResolution.x;
			var maxScaleY = Screen.height / (float)MinimumResolution.y;
			MaxScale = Mathf.Min(maxScaleX, maxScaleY);

			CurrentScale = Mathf.Max(1f, Mathf.Min(viewSettings.UISize, MaxScale));
		}

		public bool IsMinimumResolutionMet()
		{
			if (Screen.width < MinimumResolution.x) { return false; }
			if (Screen.height < MinimumResolution.y) { return false; }

			return true;
		}

		public float Scale(float value)
		{
			return value * CurrentScale;
		}

		public Vector2 Scale(Vector2 value)
		{
			return value * CurrentScale;
		}

		public float InverseScale(float value)
		{
			return value / CurrentScale;
		}

		public Vector2 InverseScale(Vector2 value)
		{
			return value / CurrentScale;
		}
	}
