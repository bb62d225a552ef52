/*
 * Holds the view's shared colour palette as static readonly fields. A few are set by field
 * initializers, which C# runs before the static constructor body. The rest are parsed from hex
 * strings in the constructor. The dark, light and unowned variants are then derived from those
 * parsed colours in HSV space. Because each derivation reads a base field, that base colour must
 * be parsed above the line that derives from it.
 */
using UnityEngine;

namespace Telmetra.Thronedream.View;

public static class StyleConstants
	{
		/// <summary>
		/// The three-component Color constructor sets alpha to 1.
		/// </summary>
		public static readonly Color BoardGridColor = new Color(0.02f, 0.02f, 0.02f);

		/// <summary>
		/// Base resource colours. Each one has a Dark counterpart derived in the static
		/// constructor.
		/// </summary>
		public static readonly Color GoldColor;
		public static readonly Color SuppliesColor;
		public static readonly Color InfluenceColor;

		public static readonly Color GoldColorDark;
		public static readonly Color SuppliesColorDark;
		public static readonly Color InfluenceColorDark;

		public static readonly Color LoyaltyColor;

		public static readonly Color ActionColor;
		public static readonly Color CharacterColor;
		/// <summary>
		/// LocationOnBoardControl tints a location's condition frame with this colour when the
		/// location is player-owned, and with ConditionLocalColorUnowned otherwise.
		/// </summary>
		public static readonly Color ConditionLocalColor;
		public static readonly Color ConditionGlobalColor;
		/// <summary>
		/// LocationOnBoardControl tints player locations with this colour and all other locations
		/// with ThreatLocationColor.
		/// </summary>
		public static readonly Color LocationColor;
		public static readonly Color UnitColor;
		public static readonly Color NoCardTypeColor;

		public static readonly Color EventOutcomePositiveColor;
		public static readonly Color EventOutcomeNegativeColor;
		public static readonly Color EventOutcomeAmbiguousColor;

		public static readonly Color ThreatActionColor;
		public static readonly Color ThreatConditionLocalColor;
		public static readonly Color ThreatConditionGlobalColor;
		public static readonly Color ThreatUnitColor;
		public static readonly Color ThreatLocationColor;
		/// <summary>
		/// Derived rather than parsed: ConditionLocalColor with both saturation and value halved.
		/// </summary>
		public static readonly Color ConditionLocalColorUnowned;

		/// <summary>
		/// Light variants keep hue, halve saturation and double value, capped at 1.
		/// </summary>
		public static readonly Color CharacterColorLight;
		public static readonly Color LocationColorLight;
		public static readonly Color UnitColorLight;
		public static readonly Color NoCardTypeColorLight;

		/// <summary>
		/// Dark variants keep hue and saturation and halve value.
		/// </summary>
		public static readonly Color CharacterColorDark;
		public static readonly Color LocationColorDark;
		public static readonly Color UnitColorDark;
		public static readonly Color NoCardTypeColorDark;

		public static readonly Color LocationEffectSymbolColorPositive;
		public static readonly Color LocationEffectSymbolColorNegative;
		public static readonly Color LocationEffectTextColor;

		public static readonly Color LocationEffectNormalColor;
		public static readonly Color LocationEffectMutedColor;

		public static readonly Color LocationEffectAbilityBorderColor;

		/// <summary>
		/// Mid grey at half intensity on every channel, with full alpha.
		/// </summary>
		public static readonly Color ExertedCardBoardTint = new Color(0.5f, 0.5f, 0.5f, 1f);

		public static readonly Color PositiveColor;
		public static readonly Color NeutralColor;
		public static readonly Color NegativeColor;

		public static readonly Color UI_Highlight_Cell_Combat = Color.red;

		public static readonly Color PrimaryTextColor;
		public static readonly Color SecondaryTextColor;
		public static readonly Color TertiaryTextColor;
		public static readonly Color HighlightedTextColor;

		static StyleConstants()
		{
			_ = ColorUtility.TryParseHtmlString("#CCAA44", out GoldColor);
			_ = ColorUtility.TryParseHtmlString("#33BBEE", out SuppliesColor);
			_ = ColorUtility.TryParseHtmlString("#AA44DD", out InfluenceColor);

			// h, s and v are reused by every derivation below. Each RGBToHSV call overwrites all
			// three before they are read. For example, a value of 0.8 becomes 0.4 in the dark
			// variant.
			Color.RGBToHSV(GoldColor, out var h, out var s, out var v);
			GoldColorDark = Color.HSVToRGB(h, s, v * 0.5f);
			Color.RGBToHSV(SuppliesColor, out h, out s, out v);
			SuppliesColorDark = Color.HSVToRGB(h, s, v * 0.5f);
			Color.RGBToHSV(InfluenceColor, out h, out s, out v);
			InfluenceColorDark = Color.HSVToRGB(h, s, v * 0.5f);

			_ = ColorUtility.TryParseHtmlString("#9B59B6", out LoyaltyColor);

			_ = ColorUtility.TryParseHtmlString("#006677", out ActionColor);
			_ = ColorUtility.TryParseHtmlString("#CC0088", out CharacterColor);
			_ = ColorUtility.TryParseHtmlString("#445544", out ConditionLocalColor);
			_ = ColorUtility.TryParseHtmlString("#229944", out ConditionGlobalColor);
			_ = ColorUtility.TryParseHtmlString("#4D4033", out LocationColor);
			_ = ColorUtility.TryParseHtmlString("#00A3CC", out UnitColor);
			_ = ColorUtility.TryParseHtmlString("#5B5B5B", out NoCardTypeColor);

			_ = ColorUtility.TryParseHtmlString("#D5B788", out EventOutcomePositiveColor);
			_ = ColorUtility.TryParseHtmlString("#32322E", out EventOutcomeNegativeColor);
			_ = ColorUtility.TryParseHtmlString("#83745B", out EventOutcomeAmbiguousColor);

			_ = ColorUtility.TryParseHtmlString("#CC3366", out ThreatActionColor);
			_ = ColorUtility.TryParseHtmlString("#CC6633", out ThreatConditionLocalColor);
			_ = ColorUtility.TryParseHtmlString("#882233", out ThreatConditionGlobalColor);
			_ = ColorUtility.TryParseHtmlString("#CC3333", out ThreatUnitColor);
			_ = ColorUtility.TryParseHtmlString("#AA4433", out ThreatLocationColor);
			// ConditionLocalColor was parsed above, so it is ready here. A saturation of 0.6 and a
			// value of 0.4 would become 0.3 and 0.2.
			Color.RGBToHSV(ConditionLocalColor, out h, out s, out v);
			ConditionLocalColorUnowned = Color.HSVToRGB(h, s * 0.5f, v * 0.5f);

			Color.RGBToHSV(CharacterColor, out h, out s, out v);
			// Doubling the value can pass 1, so it is capped. A value of 0.7 becomes 1, while 0.3
			// becomes 0.6. A saturation of 0.8 drops to 0.4.
			CharacterColorLight = Color.HSVToRGB(h, s * 0.5f, Mathf.Min(1, v * 2));
			Color.RGBToHSV(LocationColor, out h, out s, out v);
			LocationColorLight = Color.HSVToRGB(h, s * 0.5f, Mathf.Min(1, v * 2));
			Color.RGBToHSV(UnitColor, out h, out s, out v);
			UnitColorLight = Color.HSVToRGB(h, s * 0.5f, Mathf.Min(1, v * 2));
			Color.RGBToHSV(NoCardTypeColor, out h, out s, out v);
			NoCardTypeColorLight = Color.HSVToRGB(h, s * 0.5f, Mathf.Min(1, v * 2));

			Color.RGBToHSV(CharacterColor, out h, out s, out v);
			CharacterColorDark = Color.HSVToRGB(h, s, v * 0.5f);
			Color.RGBToHSV(LocationColor, out h, out s, out v);
			LocationColorDark = Color.HSVToRGB(h, s, v * 0.5f);
			Color.RGBToHSV(UnitColor, out h, out s, out v);
			UnitColorDark = Color.HSVToRGB(h, s, v * 0.5f);
			Color.RGBToHSV(NoCardTypeColor, out h, out s, out v);
			NoCardTypeColorDark = Color.HSVToRGB(h, s, v * 0.5f);

			_ = ColorUtility.TryParseHtmlString("#FFFFFF", out LocationEffectSymbolColorPositive);
			_ = ColorUtility.TryParseHtmlString("#330000", out LocationEffectSymbolColorNegative);
			_ = ColorUtility.TryParseHtmlString("#EEEEEE", out LocationEffectTextColor);

			_ = ColorUtility.TryParseHtmlString("#FFFFFF", out LocationEffectNormalColor);
			_ = ColorUtility.TryParseHtmlString("#808080", out LocationEffectMutedColor);

			_ = ColorUtility.TryParseHtmlString("#EEEEEE", out LocationEffectAbilityBorderColor);

			_ = ColorUtility.TryParseHtmlString("#166534", out PositiveColor);
			_ = ColorUtility.TryParseHtmlString("#CA8A04", out NeutralColor);
			_ = ColorUtility.TryParseHtmlString("#991B1B", out NegativeColor);

			_ = ColorUtility.TryParseHtmlString("#F3F4F6", out PrimaryTextColor);
			_ = ColorUtility.TryParseHtmlString("#D1D5DB", out SecondaryTextColor);
			_ = ColorUtility.TryParseHtmlString("#9CA3AF", out TertiaryTextColor);
			_ = ColorUtility.TryParseHtmlString("#FFDEAD", out HighlightedTextColor);
		}
	}
