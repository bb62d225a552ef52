/*
 * Renders one card's view data into a UI Toolkit card element and reports pointer activity on it.
 * The constructor finds the named child elements under Root, attaches optional card and text
 * tooltips, and hooks a mouse handler whose callbacks raise Clicked, MouseEntered and MouseExited
 * with the CardView stored by the latest Update. Update restyles the border, overlays, labels,
 * images, cost and dependency badge, picking one of two layouts from ShowInSmallFormat, which is
 * fixed at construction. The highlight methods and the DOTween exertion animations only adjust
 * styles afterwards, and ResetDependencyBorderColor reads the stored CardView, so Update must run
 * first.
 */
using System;
using System.Threading.Tasks;
using DG.Tweening;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

internal class CardControl : UIControl
{
    /// <summary>
    /// The Small constants are the larger numbers: the small format uses a 13-point stats font
    /// against 11 in the normal format, and likewise for the title.
    /// </summary>
    public const float StatsLabelFontSize_Normal = 11.0f;
    public const float StatsLabelFontSize_Small = 13.0f;
    
    private const int EffectsLabelFontSize_Normal = 10;
    /// <summary>
    /// Used only in the small format, together with ResizeTextToFit, so the label may shrink the
    /// text from this starting size.
    /// </summary>
    private const int EffectsLabelFontSize_Small = 14;
    private const float TitleLabelFontSize_Normal = 10;
    private const float TitleLabelFontSize_Small = 13;
    /// <summary>
    /// These heights also become the top offset of InnerCard and LocationMarkersOverlay, so card
    /// content starts just below the title band: 16 units normally, 27 in the small format.
    /// </summary>
    private const float TitleLabelHeight_Normal = 16;
    private const float TitleLabelHeight_Small = 27;
    
    /// <summary>
    /// Turns image file paths into sprites for both the main card image and the dependency badge.
    /// </summary>
    private readonly IImageCache ImageCache;
    /// <summary>
    /// Supplies the durations of the exert and unexert fades.
    /// </summary>
    private readonly IViewParameters ViewParameters;
    
    private readonly VisualElement InnerCard;
    
    /// <summary>
    /// The four connectors are shown or hidden through opacity, so each keeps its layout space even
    /// when hidden.
    /// </summary>
    private readonly VisualElement LocationMarkersOverlay;
    private readonly VisualElement TopConnector;
    private readonly VisualElement BottomConnector;
    private readonly VisualElement LeftConnector;
    private readonly VisualElement RightConnector;
    
    private readonly VisualElement CardImage;
    
    private readonly AdvancedLabel CardStatsLabel;
    private readonly AdvancedLabel CardTypeLabel;
    
    private readonly VisualElement CardTextContainer;
    private readonly AdvancedLabel EffectsTextLabel;
    /// <summary>
    /// Shown in place of the effects label when there is nothing to show, or shown alongside it
    /// beside flavour text, depending on the format.
    /// </summary>
    private readonly VisualElement Spacer;
    
    private readonly VisualElement FlavorTextContainer;
    private readonly AdvancedLabel FlavorTextLabel;
    
    private readonly VisualElement CostContainer;
    
    private readonly AdvancedLabel CostLabel;
    
    private readonly VisualElement TitleBackground;
    private readonly VisualElement TitleLabelContainer;
    private readonly AdvancedLabel TitleLabel;
    
    /// <summary>
    /// The whole dependency badge is hidden when the card has no dependency image; the highlight
    /// element inside it is shown only by UpdateDependecyBorderColor.
    /// </summary>
    private readonly VisualElement DependencyContainer;
    private readonly VisualElement DependencyImageContainer;
    private readonly VisualElement DependencyImageHighlight;
    
    /// <summary>
    /// Its display is set by Update and by the two exertion animations; the animations also drive
    /// its opacity.
    /// </summary>
    private readonly VisualElement ExertedOverlay;
    
    /// <summary>
    /// Stays null when no tooltip control was passed in, which is why each use goes through the
    /// null-conditional operator.
    /// </summary>
    private readonly CardTooltip CardTooltip;
    private readonly TextTooltip TextTooltip;

    /// <summary>
    /// Hidden again on every Update, so a colour set by UpdateImageOverlayHighlight lasts only
    /// until the next Update.
    /// </summary>
    private readonly VisualElement CardImageOverlay;

    /// <summary>
    /// Each event carries the CardView from the most recent Update; before the first Update it is
    /// the field's default value.
    /// </summary>
    public event Action<CardView> Clicked;
    public event Action<CardView> MouseEntered;
    public event Action<CardView> MouseExited;

    /// <summary>
    /// Read only inside Update, so a change takes effect on the next Update call.
    /// </summary>
    public bool IsTooltipEnabled { get; set; } = true;
    
    /// <summary>
    /// Chosen once in the constructor; the default argument is true, so the small layout applies
    /// unless a caller passes false.
    /// </summary>
    private readonly bool ShowInSmallFormat;

    /// <summary>
    /// Stored so that the mouse events and ResetDependencyBorderColor can refer to the card after
    /// Update returns.
    /// </summary>
    private CardView CardView;
    
    public CardControl(
        IMouseHandlerService mouseHandlerService,
        IImageCache imageCache,
        IViewParameters viewParameters,
        CardTooltipControl? cardTooltipControl = null,
        TextTooltipControl? textTooltipControl = null,
        bool showInSmallFormat = true
        ) : base("Card", "card-control")
    {
        ImageCache = imageCache;
        ViewParameters = viewParameters;
        
        ShowInSmallFormat = showInSmallFormat;

        // The style sheet is loaded from Resources by name and added to this card's root on every
        // construction.
        var stylesheet = Resources.Load<StyleSheet>("ThronedreamUSS");
        Root.styleSheets.Add(stylesheet);

        // Each lookup matches an element name in the card template; a name with no match leaves
        // that field null, and Update would then fail when it styles it.
        InnerCard = Root.Q<VisualElement>("inner-card");

        LocationMarkersOverlay = Root.Q<VisualElement>("location-markers-overlay");
        TopConnector = Root.Q<VisualElement>("top-connector");
        BottomConnector = Root.Q<VisualElement>("bottom-connector");
        LeftConnector = Root.Q<VisualElement>("left-connector");
        RightConnector = Root.Q<VisualElement>("right-connector");

        CardImage = Root.Q<VisualElement>("card-image");

        CardStatsLabel = Root.Q<AdvancedLabel>("card-stats-label");
        CardTypeLabel = Root.Q<AdvancedLabel>("card-type-label");

        CardTextContainer = Root.Q<VisualElement>("card-text-container");
        EffectsTextLabel = Root.Q<AdvancedLabel>("effects-text-label");
        Spacer = Root.Q<VisualElement>("spacer");

        FlavorTextContainer = Root.Q<VisualElement>("flavor-text-container");
        FlavorTextLabel = Root.Q<AdvancedLabel>("flavor-text-label");

        CostContainer = Root.Q<VisualElement>("cost-container");

        CostLabel = Root.Q<AdvancedLabel>("cost-label");

        TitleBackground = Root.Q<VisualElement>("title-background");
        TitleLabelContainer = Root.Q<VisualElement>("title-container");
        TitleLabel = Root.Q<AdvancedLabel>("title-label");

        DependencyContainer = Root.Q<VisualElement>("dependency-container");
        DependencyImageContainer = Root.Q<VisualElement>("dependency-image-container");
        DependencyImageHighlight = Root.Q<VisualElement>("dependency-image-highlight");

        ExertedOverlay = Root.Q<VisualElement>("exerted-overlay");

        CardImageOverlay = Root.Q<VisualElement>("card-image-overlay");

        // A tooltip is created and attached to Root only when its control is supplied.
        if (cardTooltipControl != null)
        {
            CardTooltip = cardTooltipControl.AddTooltipTo(Root);
        }

        if (textTooltipControl != null)
        {
            TextTooltip = textTooltipControl.AddTooltipTo(Root);
        }

        // The handler is registered on Root, so pointer events anywhere on the card, including
        // child elements, reach these callbacks.
        var mouseHandler = mouseHandlerService.AddMouseHandler(Root);
        mouseHandler.OnMouseDown += (v) =>
        {
            // Only button 0, the primary button, raises Clicked; other buttons are ignored.
            if (v.button == 0)
            {
                Clicked?.Invoke(CardView);
            }
        };
        mouseHandler.OnMouseEnter += _ =>
        {
            MouseEntered?.Invoke(CardView);
        };
        mouseHandler.OnMouseLeave += _ =>
        {
            MouseExited?.Invoke(CardView);
        };
    }

    /// <summary>
    /// Sets all four sides at once; it is shared by Update and UpdateCardHighlight, so a highlight
    /// border stays until the next Update restores the card's own colour.
    /// </summary>
    void SetBorderColor(StyleColor color)
    {
        Root.style.borderBottomColor = color;
        Root.style.borderLeftColor = color;
        Root.style.borderRightColor = color;
        Root.style.borderTopColor = color;
    }
    
    public void Update(CardView cardView, bool showExertion = false)
    {
        CardView = cardView;

        // Resetting the border here also clears any colour left by UpdateCardHighlight.
        SetBorderColor(cardView.BorderColor);

        // showExertion defaults to false, so an exerted card still shows no overlay unless the
        // caller asks for it.
        if (showExertion && cardView.IsExerted)
        {
            ExertedOverlay.style.display = DisplayStyle.Flex;
        }
        else
        {
            ExertedOverlay.style.display = DisplayStyle.None;
        }

        // The tint depends on type and side; Character and the three event-outcome types use one
        // colour regardless of IsPlayer. Any type not listed throws, so a new card type must be
        // added here before it can be displayed.
        var backgroundColor = cardView.CardType switch
        {
            CardView.Type.CharacterLocation => cardView.IsPlayer ? StyleConstants.LocationColor : StyleConstants.ThreatLocationColor,
            CardView.Type.CharacterUnit => cardView.IsPlayer ? StyleConstants.UnitColor : StyleConstants.ThreatUnitColor,
            CardView.Type.Character => StyleConstants.CharacterColor,
            CardView.Type.CharacterAction => cardView.IsPlayer ? StyleConstants.ActionColor : StyleConstants.ThreatActionColor,
            CardView.Type.CharacterLocalCondition => cardView.IsPlayer ? StyleConstants.ConditionLocalColor : StyleConstants.ThreatConditionLocalColor,
            CardView.Type.CharacterGlobalCondition => cardView.IsPlayer ? StyleConstants.ConditionGlobalColor : StyleConstants.ThreatConditionGlobalColor,
            CardView.Type.EventOutcomeBeneficial => StyleConstants.EventOutcomePositiveColor,
            CardView.Type.EventOutcomeHarmful => StyleConstants.EventOutcomeNegativeColor,
            CardView.Type.EventOutcomeAmbiguous => StyleConstants.EventOutcomeAmbiguousColor,
            _ => throw new Exception($"Invalid CardType {cardView.CardType}")
        };
        
        Root.style.unityBackgroundImageTintColor = new StyleColor(backgroundColor);

        // Opacity is used instead of display so hidden connectors still occupy their space and the
        // card layout does not shift.
        TopConnector.style.opacity = cardView.TopConnector == CardView.ConnectorState.None ? 0 : 1;
        BottomConnector.style.opacity = cardView.BottomConnector == CardView.ConnectorState.None ? 0 : 1;
        LeftConnector.style.opacity = cardView.LeftConnector == CardView.ConnectorState.None ? 0 : 1;
        RightConnector.style.opacity = cardView.RightConnector == CardView.ConnectorState.None ? 0 : 1;

        if (cardView.ImageFilePath == null)
        {
            // The cast makes the null go through the Texture2D conversion, which clears any image
            // left from a previous card.
            CardImage.style.backgroundImage = (Texture2D)null;
        }
        else
        {
            var sprite = ImageCache.GetSprite(cardView.ImageFilePath);
            CardImage.style.backgroundImage = new StyleBackground(sprite);
        }

        TitleLabel.text = cardView.Name;

        // Null or empty stat text hides the stats label entirely.
        if (string.IsNullOrEmpty(cardView.StatText))
        {
            CardStatsLabel.style.display = DisplayStyle.None;
        }
        else
        {
            CardStatsLabel.style.display = DisplayStyle.Flex;
            CardStatsLabel.text = cardView.StatText;
        }

        if (cardView.IsPlayer)
        {
            // Event outcomes read "Event" for both player and threat cards; every other type gains
            // a "Threat " prefix when IsPlayer is false.
            CardTypeLabel.text = cardView.CardType switch
            {
                CardView.Type.CharacterLocation => "Location",
                CardView.Type.CharacterUnit => "Unit",
                CardView.Type.Character => "Character",
                CardView.Type.CharacterAction => "Action",
                CardView.Type.CharacterLocalCondition => "Local Condition",
                CardView.Type.CharacterGlobalCondition => "Global Condition",
                CardView.Type.EventOutcomeAmbiguous => "Event",
                CardView.Type.EventOutcomeHarmful => "Event",
                CardView.Type.EventOutcomeBeneficial => "Event",
                _ => ""
            };
        }
        else
        {
            CardTypeLabel.text = cardView.CardType switch
            {
                CardView.Type.CharacterLocation => "Threat Location",
                CardView.Type.CharacterUnit => "Threat Unit",
                CardView.Type.Character => "Threat Character",
                CardView.Type.CharacterAction => "Threat Action",
                CardView.Type.CharacterLocalCondition => "Threat Local Condition",
                CardView.Type.CharacterGlobalCondition => "Threat Global Condition",
                CardView.Type.EventOutcomeAmbiguous => "Event",
                CardView.Type.EventOutcomeHarmful => "Event",
                CardView.Type.EventOutcomeBeneficial => "Event",
                _ => ""
            };
        }

        // Hides the type label whenever the switch produced an empty string.
        if (string.IsNullOrEmpty(CardTypeLabel.text))
        {
            CardTypeLabel.style.display = DisplayStyle.None;
        }
        else
        {
            CardTypeLabel.style.display = DisplayStyle.Flex;
        }

        if (ShowInSmallFormat)
        {
            InnerCard.style.top = TitleLabelHeight_Small;
            LocationMarkersOverlay.style.top = TitleLabelHeight_Small;

            TitleBackground.style.height = TitleLabelHeight_Small;
            TitleLabelContainer.style.height = TitleLabelHeight_Small;
            TitleLabel.style.height = TitleLabelHeight_Small;
            CostLabel.style.minHeight = TitleLabelHeight_Small;
            
            TitleLabel.SetFontSize(TitleLabelFontSize_Small);
            CardStatsLabel.SetFontSize(StatsLabelFontSize_Small);

            // In the small format the effects label fills the free space, is centred, and is
            // allowed to shrink its text to fit.
            EffectsTextLabel.style.flexGrow = 1;
            EffectsTextLabel.style.unityTextAlign = TextAnchor.MiddleCenter;
            EffectsTextLabel.ResizeTextToFit = true;
            EffectsTextLabel.SetFontSize(EffectsLabelFontSize_Small);
            
            // cardView.Text must not be null here, because Replace is called on it directly.
            var text = cardView.Text;
            
            // Order matters: the joined pair must be replaced before the single tags are stripped.
            // For example, "<e>A</e><e>B<se>C</se></e>" becomes "A<size=50%>\n\n</size>B\n└> C",
            // with separate effects divided by a half-size blank line and each sub-effect starting
            // a new line with the arrow.
            text = text.Replace("</e><e>", "<size=50%>\n\n</size>");
            text = text.Replace("<e>", "");
            text = text.Replace("</e>", "");
            text = text.Replace("<se>", "\n└> ");
            text = text.Replace("</se>", "");
            
            EffectsTextLabel.text = text;

            CardTextContainer.style.justifyContent = Justify.Center;

            // Flavour text is never shown in the small format.
            FlavorTextContainer.style.display = DisplayStyle.None;
            
            // An empty result, or a text consisting only of a hyphen drawn in a fully transparent
            // colour, hides the effects label and shows the spacer in its place.
            if (string.IsNullOrEmpty(text) || text == "<color=#00000000>-</color>")
            {
                EffectsTextLabel.style.display = DisplayStyle.None;
                Spacer.style.display = DisplayStyle.Flex;
            } 
            else
            {
                EffectsTextLabel.style.display = DisplayStyle.Flex;
                Spacer.style.display = DisplayStyle.None;
            }
        }
        else
        {
            InnerCard.style.top = TitleLabelHeight_Normal;
            LocationMarkersOverlay.style.top = TitleLabelHeight_Normal;

            TitleBackground.style.height = TitleLabelHeight_Normal;
            TitleLabelContainer.style.height = TitleLabelHeight_Normal;
            TitleLabel.style.height = TitleLabelHeight_Normal;
            CostLabel.style.minHeight = TitleLabelHeight_Normal;
            
            TitleLabel.SetFontSize(TitleLabelFontSize_Normal);
            CardStatsLabel.SetFontSize(StatsLabelFontSize_Normal);

            // The normal format aligns text to the top left at a fixed size, so long text may run
            // past the label instead of being shrunk.
            EffectsTextLabel.style.flexGrow = 0;
            EffectsTextLabel.style.unityTextAlign = TextAnchor.UpperLeft;
            EffectsTextLabel.ResizeTextToFit = false;
            EffectsTextLabel.SetFontSize(TitleLabelFontSize_Normal);

            var text = cardView.Text;

            // Effects become bullet lines and sub-effects become indented bullets:
            // "<e>A</e><e>B<se>C</se></e>" becomes "• A\n• B\n    • C\n".
            text = text.Replace("<e>", "• ");
            text = text.Replace("</e>", "\n");
            text = text.Replace("<se>", "\n    • ");
            text = text.Replace("</se>", "");

            EffectsTextLabel.text = text;

            CardTextContainer.style.justifyContent = Justify.FlexStart;

            FlavorTextContainer.style.display = DisplayStyle.Flex;

            // Without flavour text, the effects label and spacer are hidden and the raw,
            // unconverted card text is placed in the flavour label instead.
            if (cardView.FlavourText == null)
            {
                EffectsTextLabel.style.display = DisplayStyle.None;
                Spacer.style.display = DisplayStyle.None;
                FlavorTextLabel.text = cardView.Text;
            } 
            else
            {
                EffectsTextLabel.style.display = DisplayStyle.Flex;
                Spacer.style.display = DisplayStyle.Flex;
                FlavorTextLabel.text = cardView.FlavourText;
            }
        }

        // A null or empty cost hides the whole cost container.
        if (string.IsNullOrEmpty(cardView.Cost))
        {
            CostContainer.style.display = DisplayStyle.None;
        }
        else
        {
            CostContainer.style.display = DisplayStyle.Flex;
            CostLabel.text = cardView.Cost;
        }

        if (cardView.DependencyImageFilePath == null)
        {
            DependencyContainer.style.display = DisplayStyle.None;
        }
        else
        {
            // The badge border takes the card's own dependency colour here;
            // UpdateDependecyBorderColor and ResetDependencyBorderColor later switch it away and
            // back.
            DependencyContainer.style.display = DisplayStyle.Flex;
            var sprite = ImageCache.GetSprite(cardView.DependencyImageFilePath);
            DependencyImageContainer.style.backgroundImage = new StyleBackground(sprite);

            DependencyImageContainer.style.borderBottomColor = new StyleColor(cardView.DependencyBorderColor);
            DependencyImageContainer.style.borderLeftColor = new StyleColor(cardView.DependencyBorderColor);
            DependencyImageContainer.style.borderRightColor = new StyleColor(cardView.DependencyBorderColor);
            DependencyImageContainer.style.borderTopColor = new StyleColor(cardView.DependencyBorderColor);
        }

        CardImageOverlay.style.visibility = Visibility.Hidden;
        
        // With tooltips disabled, both tooltips are given null in place of the card and its text.
        CardTooltip?.SetCard(IsTooltipEnabled ? cardView : null);
        TextTooltip?.SetText(IsTooltipEnabled ? cardView.TooltipText : null);
    }

    /// <summary>
    /// Overrides the border that Update set; the next Update restores the card's own colour.
    /// </summary>
    public void UpdateCardHighlight(Color color)
    {
        SetBorderColor(color);
    }

    public void UpdateImageOverlayHighlight(Color color)
    {
        CardImageOverlay.style.backgroundColor = new StyleColor(color);
        CardImageOverlay.style.visibility = Visibility.Visible;
    }

    public void ClearImageOverlayHighlight()
    {
        CardImageOverlay.style.visibility = Visibility.Hidden;
    }

    /// <summary>
    /// While highlighted, the badge border is forced to white and the colour appears on the
    /// separate highlight element; ResetDependencyBorderColor undoes both.
    /// </summary>
    public void UpdateDependecyBorderColor(Color color)
    {
        DependencyImageContainer.style.borderBottomColor = new StyleColor(Color.white);
        DependencyImageContainer.style.borderLeftColor = new StyleColor(Color.white);
        DependencyImageContainer.style.borderRightColor = new StyleColor(Color.white);
        DependencyImageContainer.style.borderTopColor = new StyleColor(Color.white);
        DependencyImageHighlight.style.backgroundColor = new StyleColor(color);
        DependencyImageHighlight.style.visibility = Visibility.Visible;
    }

    /// <summary>
    /// Restores the colours from the stored CardView, so it depends on an earlier Update having
    /// stored one.
    /// </summary>
    public void ResetDependencyBorderColor()
    {
        DependencyImageContainer.style.borderBottomColor = new StyleColor(CardView.DependencyBorderColor);
        DependencyImageContainer.style.borderLeftColor = new StyleColor(CardView.DependencyBorderColor);
        DependencyImageContainer.style.borderRightColor = new StyleColor(CardView.DependencyBorderColor);
        DependencyImageContainer.style.borderTopColor = new StyleColor(CardView.DependencyBorderColor);
        DependencyImageHighlight.style.visibility = Visibility.Hidden;
    }

    /// <summary>
    /// The overlay is made visible at opacity 0 and faded to 1 with an OutSine ease; the returned
    /// task completes when the tween finishes, leaving the overlay fully shown.
    /// </summary>
    public Task AnimateBeingExertedAsync()
    {
        ExertedOverlay.style.display = DisplayStyle.Flex;
        ExertedOverlay.style.opacity = 0.0f;
        return DOVirtual.Float(0.0f, 1.0f, ViewParameters.Animation_BecomeExerted_Duration,
                (value) =>
                {
                    ExertedOverlay.style.opacity = value;
                })
            .SetEase(Ease.OutSine).WaitForCompletionAsync();
    }

    /// <summary>
    /// Fades the overlay from 1 to 0, then sets display to None on completion, so the card ends in
    /// the same state Update gives a card that is not exerted.
    /// </summary>
    public Task AnimateBeingUnexertedAsync()
    {
        ExertedOverlay.style.display = DisplayStyle.Flex;
        ExertedOverlay.style.opacity = 1.0f;
        return DOVirtual.Float(1.0f, 0.0f, ViewParameters.Animation_BecomeUnExerted_Duration,
                (value) =>
                {
                    ExertedOverlay.style.opacity = value;
                })
            .SetEase(Ease.OutSine).OnComplete(() =>
            {
                ExertedOverlay.style.display = DisplayStyle.None;
            }).WaitForCompletionAsync();
    }
}
