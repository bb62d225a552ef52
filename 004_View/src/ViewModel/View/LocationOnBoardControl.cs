/*
 * Renders one location card on the board as a reusable UI control. The constructor looks up named
 * child elements under Root once and keeps them in fields. Update then rewrites every style it
 * touches from a CardView location and an optional condition card, so repeated calls need no reset
 * between them. Structure badge colours and connector tints come from the palette built in the
 * static constructor, while the card and condition frame tints come from StyleConstants.
 */
using UnityEngine;
using UnityEngine.UIElements;

using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.State;

namespace Telmetra.Thronedream.View;

public class LocationOnBoardControl : UIControl
	{
		/// <summary>
		/// Background and text pairs for the structure badge. Update picks exactly one pair per
		/// call, checking destroyed, then failed, then damaged, then healthy.
		/// </summary>
		private static readonly Color HealthyStructureBackgroundColor;
		private static readonly Color DamagedStructureBackgroundColor;
		private static readonly Color FailedStructureBackgroundColor;
		private static readonly Color DestroyedStructureBackgroundColor;

		private static readonly Color HealthyStructureTextColor;
		private static readonly Color DamagedStructureTextColor;
		private static readonly Color FailedStructureTextColor;
		private static readonly Color DestroyedStructureTextColor;

		/// <summary>
		/// Connector tints: the blocked one marks an OpenContested side, and the open one marks
		/// every other visible side.
		/// </summary>
		private static readonly Color ConnectorOpenColor;
		private static readonly Color ConnectorBlockedColor;

		/// <summary>
		/// Runs once, before the first instance is built or any static member is used, so every
		/// control shares these parsed colours.
		/// </summary>
		static LocationOnBoardControl()
		{
			_ = ColorUtility.TryParseHtmlString("#6ED1E3", out HealthyStructureBackgroundColor);
			_ = ColorUtility.TryParseHtmlString("#E0DC9A", out DamagedStructureBackgroundColor);
			_ = ColorUtility.TryParseHtmlString("#E6A6A6", out FailedStructureBackgroundColor);
			_ = ColorUtility.TryParseHtmlString("#808080", out DestroyedStructureBackgroundColor);

			_ = ColorUtility.TryParseHtmlString("#1B1B1B", out HealthyStructureTextColor);
			// Damaged and failed text colours parse the same string, so only the badge background
			// tells those two states apart.
			_ = ColorUtility.TryParseHtmlString("#D40000", out DamagedStructureTextColor);
			_ = ColorUtility.TryParseHtmlString("#D40000", out FailedStructureTextColor);
			_ = ColorUtility.TryParseHtmlString("#1B1B1B", out DestroyedStructureTextColor);

			_ = ColorUtility.TryParseHtmlString("#FFBA47", out ConnectorOpenColor);
			_ = ColorUtility.TryParseHtmlString("#7F7F7F", out ConnectorBlockedColor);
		}

		private readonly IImageCache ImageCache;

		private readonly VisualElement TopConnector;
		private readonly VisualElement BottomConnector;
		private readonly VisualElement LeftConnector;
		private readonly VisualElement RightConnector;
		private readonly VisualElement CardImage;
		private readonly Label TitleLabel;

		private readonly VisualElement ConditionFrame;
		private readonly VisualElement ConditionImage;

		private readonly VisualElement StructureBorder;
		private readonly Label StructureLabel;

		public LocationOnBoardControl(IImageCache imageCache)
			: base("LocationOnBoard", "location-on-board-control")
		{
			ImageCache = imageCache;

			// Each name must match an element under Root. Q returns null when nothing matches, and
			// Update would then throw on that field.
			TopConnector = Root.Q<VisualElement>("top-connector");
			BottomConnector = Root.Q<VisualElement>("bottom-connector");
			LeftConnector = Root.Q<VisualElement>("left-connector");
			RightConnector = Root.Q<VisualElement>("right-connector");
			CardImage = Root.Q<VisualElement>("card-image");
			TitleLabel = Root.Q<Label>("title-label");

			ConditionFrame = Root.Q<VisualElement>("condition-frame");
			ConditionImage = Root.Q<VisualElement>("condition-image");

			StructureBorder = Root.Q<VisualElement>("structure-border");
			StructureLabel = Root.Q<Label>("structure-label");
		}

		public void Update(CardView location, CardView? condition)
		{
			// Player-owned locations get the location tint and all others get the threat tint. The
			// condition frame follows the same ownership split below.
			Root.style.unityBackgroundImageTintColor = location.IsPlayer ?
				new StyleColor(StyleConstants.LocationColor) :
				new StyleColor(StyleConstants.ThreatLocationColor);
			ConditionFrame.style.unityBackgroundImageTintColor = location.IsPlayer ?
				new StyleColor(StyleConstants.ConditionLocalColor) :
				new StyleColor(StyleConstants.ConditionLocalColorUnowned);

			// A Closed side is hidden with opacity 0, so the element still occupies its layout
			// space and the card does not shift. Its tint is still assigned. OpenContested draws
			// the blocked colour and any other state draws the open colour. The same rule repeats
			// for all four sides.
			TopConnector.style.opacity = location.TopConnector == CardView.ConnectorState.Closed ? 0 : 1;
			TopConnector.style.unityBackgroundImageTintColor = location.TopConnector ==
				CardView.ConnectorState.OpenContested ?
				ConnectorBlockedColor :
				ConnectorOpenColor;

			BottomConnector.style.opacity = location.BottomConnector == CardView.ConnectorState.Closed ? 0 : 1;
			BottomConnector.style.unityBackgroundImageTintColor = location.BottomConnector ==
				CardView.ConnectorState.OpenContested ?
				ConnectorBlockedColor :
				ConnectorOpenColor;

			LeftConnector.style.opacity = location.LeftConnector == CardView.ConnectorState.Closed ? 0 : 1;
			LeftConnector.style.unityBackgroundImageTintColor = location.LeftConnector ==
				CardView.ConnectorState.OpenContested ?
				ConnectorBlockedColor :
				ConnectorOpenColor;

			RightConnector.style.opacity = location.RightConnector == CardView.ConnectorState.Closed ? 0 : 1;
			RightConnector.style.unityBackgroundImageTintColor = location.RightConnector ==
				CardView.ConnectorState.OpenContested ?
				ConnectorBlockedColor :
				ConnectorOpenColor;

			CardImage.style.backgroundImage = new StyleBackground(ImageCache.GetSprite(location.ImageFilePath));

			TitleLabel.text = location.Name;

			// Strength is shown as given, so zero or negative values appear as they are, for
			// example "-2". Branch order sets precedence. A fully damaged location shows destroyed
			// colours even at strength 0. A location with strength 0 and IsDamaged true shows
			// failed colours, not damaged ones.
			StructureLabel.text = location.Strength.ToString();
			if (location.IsFullyDamagedLocation)
			{
				StructureBorder.style.backgroundColor = DestroyedStructureBackgroundColor;
				StructureLabel.style.color = DestroyedStructureTextColor;
			}
			else if (location.Strength <= 0)
			{
				StructureBorder.style.backgroundColor = FailedStructureBackgroundColor;
				StructureLabel.style.color = FailedStructureTextColor;
			}
			else if (location.IsDamaged)
			{
				StructureBorder.style.backgroundColor = DamagedStructureBackgroundColor;
				StructureLabel.style.color = DamagedStructureTextColor;
			}
			else
			{
				StructureBorder.style.backgroundColor = HealthyStructureBackgroundColor;
				StructureLabel.style.color = HealthyStructureTextColor;
			}

			// With no condition, both frame and image are hidden. The image keeps its last sprite
			// but is not displayed. Flex brings both back once a condition is passed, and the
			// sprite is refreshed at the same time.
			if (condition is null)
			{
				ConditionFrame.style.display = DisplayStyle.None;
				ConditionImage.style.display = DisplayStyle.None;
			}
			else
			{
				ConditionFrame.style.display = DisplayStyle.Flex;
				ConditionImage.style.display = DisplayStyle.Flex;
				ConditionImage.style.backgroundImage = new StyleBackground(ImageCache.GetSprite(condition.ImageFilePath));
			}
		}
	}
