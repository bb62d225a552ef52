/*
 * Draws one board token from a CardView: the card image plus a strength badge and a
 * strength-modifier badge, tinted by card type, by player or threat side, by damage and by
 * loyalty. The constructor finds the named child elements once, and Update must be called again
 * whenever the CardView changes. Styles set on UI Toolkit elements persist, so each branch of
 * Update sets the display and colors it relies on itself rather than trusting the earlier call.
 * The badge colors are shared static values, parsed once for all instances by the static
 * constructor.
 */
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.ViewModel.State;
using static Telmetra.Thronedream.ViewModel.State.CardView;
using Type = Telmetra.Thronedream.ViewModel.State.CardView.Type;
using UnityEngine;
using UnityEngine.UIElements;


#nullable enable
namespace Telmetra.Thronedream.View.Controls;

/// <summary>
/// Each instance owns one cloned tree; the queried child elements below stay valid for the life of
/// the control.
/// </summary>
public class TokenOnBoardControl : UIControl
{
    /// <summary>
    /// Badge palette shared by all tokens; set once in the static constructor and read only by
    /// Update.
    /// </summary>
    private static readonly Color PlayerUnitStrengthBorderColor;
    private static readonly Color PlayerUnitStrengthBackgroundColor;
    private static readonly Color PlayerUnitStrengthModifierBackgroundColor;

    private static readonly Color ThreatUnitStrengthBorderColor;
    private static readonly Color ThreatUnitStrengthBackgroundColor;
    private static readonly Color ThreatUnitStrengthModifierBackgroundColor;

    private static readonly Color DamagedUnitStrengthBackgroundColor;
    private static readonly Color DamagedUnitStrengthModifierBackgroundColor;

    private static readonly Color HealthyUnitStrengthTextColor;
    private static readonly Color DamagedUnitStrengthTextColor;

    private static readonly Color CharacterStrengthBorderColor;
    private static readonly Color CharacterStrengthBackgroundColor;
    private static readonly Color LoyalCharacterStrengthBackgroundColor;
    private static readonly Color DisloyalCharacterStrengthBackgroundColor;
    private static readonly Color LoyalCharacterStrengthTextColor;
    private static readonly Color DisloyalCharacterStrengthTextColor;

    /// <summary>
    /// Turns a CardView image path into the sprite drawn in the image container.
    /// </summary>
    private readonly IImageCache ImageCache;

    private readonly VisualElement ImageContainer;
    private readonly VisualElement BorderContainer;

    private readonly VisualElement UnitStrengthBorder;
    private readonly Label UnitStrengthLabel;

    private readonly VisualElement UnitStrengthModifierBorder;
    private readonly Label ModifierLabel;

    /// <summary>
    /// Each hex string is parsed into its matching readonly field through an out argument, which is
    /// why the fields are filled here and not by initializers.
    /// </summary>
    static TokenOnBoardControl()
    {
        ColorUtility.TryParseHtmlString("#192212", out PlayerUnitStrengthBorderColor);
        ColorUtility.TryParseHtmlString("#A1E36E", out PlayerUnitStrengthBackgroundColor);
        ColorUtility.TryParseHtmlString("#507036", out PlayerUnitStrengthModifierBackgroundColor);
        ColorUtility.TryParseHtmlString("#800C0C", out ThreatUnitStrengthBorderColor);
        ColorUtility.TryParseHtmlString("#E6A6A6", out ThreatUnitStrengthBackgroundColor);
        ColorUtility.TryParseHtmlString("#725353", out ThreatUnitStrengthModifierBackgroundColor);
        ColorUtility.TryParseHtmlString("#E0DC9A", out DamagedUnitStrengthBackgroundColor);
        ColorUtility.TryParseHtmlString("#6B6749", out DamagedUnitStrengthModifierBackgroundColor);
        ColorUtility.TryParseHtmlString("#1B1B1B", out HealthyUnitStrengthTextColor);
        ColorUtility.TryParseHtmlString("#D40000", out DamagedUnitStrengthTextColor);
        ColorUtility.TryParseHtmlString("#1F0015", out CharacterStrengthBorderColor);
        ColorUtility.TryParseHtmlString("#AA8BB6", out CharacterStrengthBackgroundColor);
        ColorUtility.TryParseHtmlString("#ACC5E2", out LoyalCharacterStrengthBackgroundColor);
        ColorUtility.TryParseHtmlString("#48535E", out DisloyalCharacterStrengthBackgroundColor);
        ColorUtility.TryParseHtmlString("#1B1B1B", out LoyalCharacterStrengthTextColor);
        ColorUtility.TryParseHtmlString("#D44444", out DisloyalCharacterStrengthTextColor);
    }


    /// <summary>
    /// Clones the "TokenOnBoard" document, narrows it to "token-on-board-control", and then looks
    /// up the children that Update styles by name.
    /// </summary>
    public TokenOnBoardControl(IImageCache imageCache) : base("TokenOnBoard", "token-on-board-control")
    {
        ImageCache = imageCache;

        ImageContainer = Root.Q<VisualElement>("image-container");
        BorderContainer = Root.Q<VisualElement>("border-container");
        UnitStrengthBorder = Root.Q<VisualElement>("unit-strength-border");
        UnitStrengthLabel = Root.Q<Label>("unit-strength-label");
        UnitStrengthModifierBorder = Root.Q<VisualElement>("unit-strength-modifier-border");
        ModifierLabel = Root.Q<Label>("modifier-label");
    }

    public void Update(CardView cardView)
    {
        // The image is set before the card type is checked, so the picture changes even when an
        // unknown type later throws.
        ImageContainer.style.backgroundImage = new StyleBackground(ImageCache.GetSprite(cardView.ImageFilePath));

        if (cardView.CardType is Type.Unit)
        {
            // Shown explicitly because an earlier Condition update may have hidden the badge.
            UnitStrengthBorder.style.display = DisplayStyle.Flex;

            // A modifier of zero hides the modifier badge entirely instead of showing "0".
            if (cardView.StrengthModifier != 0)
            {
                UnitStrengthModifierBorder.style.display = DisplayStyle.Flex;
                // Arms are tried in order, so int.MinValue is caught first and shows "+0" rather
                // than "-!!". Values above 9 show "+!!" and below -9 show "-!!". Otherwise the
                // format "+#;-#;0" prints the sign, for example 3 gives "+3" and -4 gives "-4".
                ModifierLabel.text = cardView.StrengthModifier switch
                {
                    int.MinValue => "+0",
                    > 9 => "+!!",
                    < -9 => "-!!",
                    _ => $"{cardView.StrengthModifier:+#;-#;0}",
                };
            }
            else
            {
                UnitStrengthModifierBorder.style.display = DisplayStyle.None;
            }

            // The side picks the frame tint and badge borders, and damage then overrides only the
            // fill and text colors; the damaged colors are the same for both sides.
            if(cardView.IsPlayer)
            {
                BorderContainer.style.unityBackgroundImageTintColor = StyleConstants.UnitColor;
                UnitStrengthBorder.SetBorderColor(PlayerUnitStrengthBorderColor);
                UnitStrengthModifierBorder.SetBorderColor(PlayerUnitStrengthBorderColor);
                if(cardView.IsDamaged)
                {
                    UnitStrengthBorder.style.backgroundColor = DamagedUnitStrengthBackgroundColor;
                    UnitStrengthModifierBorder.style.backgroundColor = DamagedUnitStrengthModifierBackgroundColor;
                    UnitStrengthLabel.style.color = DamagedUnitStrengthTextColor;
                }
                else
                {
                    UnitStrengthBorder.style.backgroundColor = PlayerUnitStrengthBackgroundColor;
                    UnitStrengthModifierBorder.style.backgroundColor = PlayerUnitStrengthModifierBackgroundColor;
                    UnitStrengthLabel.style.color = HealthyUnitStrengthTextColor;
                }
            }
            else
            {
                BorderContainer.style.unityBackgroundImageTintColor = StyleConstants.ThreatUnitColor;
                UnitStrengthBorder.SetBorderColor(ThreatUnitStrengthBorderColor);
                UnitStrengthModifierBorder.SetBorderColor(ThreatUnitStrengthBorderColor);
                if(cardView.IsDamaged)
                {
                    UnitStrengthBorder.style.backgroundColor = DamagedUnitStrengthBackgroundColor;
                    UnitStrengthModifierBorder.style.backgroundColor = DamagedUnitStrengthModifierBackgroundColor;
                    UnitStrengthLabel.style.color = DamagedUnitStrengthTextColor;
                }
                else
                {
                    UnitStrengthBorder.style.backgroundColor = ThreatUnitStrengthBackgroundColor;
                    UnitStrengthModifierBorder.style.backgroundColor = ThreatUnitStrengthModifierBackgroundColor;
                    UnitStrengthLabel.style.color = HealthyUnitStrengthTextColor;
                }
            }

            // Shows the base strength; the modifier is shown separately in its own badge.
            UnitStrengthLabel.text = cardView.Strength.ToString();
        }
        else if (cardView.CardType is Type.Condition)
        {
            // Conditions carry no strength, so both badges are hidden and only the frame tint
            // changes; the labels keep their old text but are not displayed.
            UnitStrengthBorder.style.display = DisplayStyle.None;
            UnitStrengthModifierBorder.style.display = DisplayStyle.None;

            BorderContainer.style.unityBackgroundImageTintColor = StyleConstants.ThreatConditionLocalColor;
        }
        else if (cardView.CardType is Type.Hero)
        {
            // Heroes reuse the strength badge to show loyalty, and the modifier badge is hidden
            // because heroes have no modifier display.
            UnitStrengthBorder.style.display = DisplayStyle.Flex;
            UnitStrengthModifierBorder.style.display = DisplayStyle.None;

            BorderContainer.style.unityBackgroundImageTintColor = StyleConstants.CharacterColor;
            UnitStrengthBorder.SetBorderColor(CharacterStrengthBorderColor);
            // Disloyal and Loyal each get their own fill and text color.
            if (cardView.LoyaltyState == CardLoyalty.Disloyal)
            {
                UnitStrengthBorder.style.backgroundColor = DisloyalCharacterStrengthBackgroundColor;
                UnitStrengthLabel.style.color = DisloyalCharacterStrengthTextColor;
            }
            else if(cardView.LoyaltyState == CardLoyalty.Loyal)
            {
                UnitStrengthBorder.style.backgroundColor = LoyalCharacterStrengthBackgroundColor;
                UnitStrengthLabel.style.color = LoyalCharacterStrengthTextColor;
            }
            else
            {
                // Any other loyalty state uses the neutral character fill with the loyal text
                // color.
                UnitStrengthBorder.style.backgroundColor = CharacterStrengthBackgroundColor;
                UnitStrengthLabel.style.color = LoyalCharacterStrengthTextColor;
            }
            // The number shown for heroes is Loyalty, not Strength.
            UnitStrengthLabel.text = cardView.Loyalty.ToString();
        }
        else
        {
            // Any card type without a branch fails loudly rather than leaving stale badges on
            // screen.
            throw new System.Exception($"Unexpected card type {cardView.CardType}");
        }
    }
}
