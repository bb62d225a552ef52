/*
 * Card tooltip panel showing an enlarged card with optional text beside it, centred vertically on
 * the cursor. SetCard fills the card control, then either hides the text panel or sets its text
 * and marks the text size stale. CalculateTooltipSize adds the card width to a text width found in
 * steps, which is cached until the next text change. The left and right hooks reverse the row
 * order. AddTooltipTo wires a new CardTooltip to a UI element or a scene object.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Tooltips.Tooltips
{
    public class CardTooltipControl : TooltipControl
    {
        private readonly CardControl CardControl;

        private readonly VisualElement TooltipPanel;
        private readonly VisualElement CardPanel;
        private readonly VisualElement TextPanel;
        private readonly Label TextLabel;

        private Vector2 CachedCalculatedTextTooltipSize;
        private bool IsCachedCalculatedTextTooltipSizeValid;

        public CardTooltipControl(
            IViewParameters viewParameters,
            IScalingService scalingService,
            IMouseHandlerService mouseHandlerService,
            IImageCache imageCache,
            UIMouseService uIMouseService,
            [FromKeyedServices("Root UI Document")] UIDocument uiDocument)
            : base(viewParameters, scalingService, uIMouseService, uiDocument, "CardTooltip", "card-tooltip-control", "tooltip-panel")
        {
            Anchor = TooltipAnchor.CenterLeft;

            TooltipPanel = Root.Q<VisualElement>("tooltip-panel");
            CardPanel = Root.Q<VisualElement>("card-panel");
            TextPanel = Root.Q<VisualElement>("text-panel");
            TextLabel = Root.Q<Label>("text-label");

            CardControl = new CardControl(mouseHandlerService, imageCache, viewParameters, showInSmallFormat: false);
            CardPanel.Add(CardControl.Root);

            // Scaling from the top-left keeps the card's origin where the panel places it.
            CardControl.Root.style.transformOrigin = new TransformOrigin(0, 0);
            CardControl.Root.style.scale = new Vector2(2f, 2f);

            Hide();
        }

        protected override Vector2 CalculateTooltipSize()
        {
            // A zero width is returned at once, so Update parks the panel off-screen until the
            // card panel has a size.
            var tooltipSize = new Vector2(CardPanel.resolvedStyle.width, CardPanel.resolvedStyle.height);

            if (tooltipSize.x == 0)
                return tooltipSize;

            if (TextPanel.style.display != DisplayStyle.None)
            {
                if (!IsCachedCalculatedTextTooltipSizeValid)
                {
                    var minTooltipWidth = ViewParameters.Tooltip_Text_MinTooltipWidth;
                    var widthIncrement = ViewParameters.Tooltip_Text_WidthIncrement;
                    var textPadding = ViewParameters.Tooltip_Text_Padding;

                    // The text gets at most half the screen minus padding, the cursor gap and the
                    // card. With 1920 wide, padding 10 and card 400, that is 960 - 20 - 8 - 400 =
                    // 532.
                    var maxWidth = ScalingService.LogicalScreen.x * 0.5f - textPadding * 2 - Mathf.Abs(MouseOffsetX) - tooltipSize.x;
                    var maxHeight = ScalingService.LogicalScreen.y * 0.5f - textPadding * 2 - Mathf.Abs(MouseOffsetY);

                    Vector2 textSize;

                    var givenWidth = minTooltipWidth;
                    float height;

                    // Widen from the minimum until the measured height fits a 16:9 box at the next
                    // width, or the cap is passed.
                    do
                    {
                        height = TextLabel.MeasureTextSize(TextLabel.text, givenWidth, VisualElement.MeasureMode.Exactly, 0, VisualElement.MeasureMode.Undefined).y;
                        givenWidth += widthIncrement;
                    }
                    while (height > givenWidth * 9f / 16f && givenWidth <= maxWidth);

                    // Keep widening while the text fills the width at the same height. The first
                    // narrower or taller measurement becomes the size.
                    while (givenWidth <= maxWidth)
                    {
                        textSize = TextLabel.MeasureTextSize(TextLabel.text, givenWidth, VisualElement.MeasureMode.AtMost, 0, VisualElement.MeasureMode.Undefined);
                        if (textSize.y != height || textSize.x < givenWidth)
                        {
                            givenWidth = textSize.x;
                            height = textSize.y;
                            break;
                        }
                        givenWidth += widthIncrement;
                    }

                    // Past the cap, measure at the cap itself.
                    if (givenWidth > maxWidth)
                    {
                        textSize = TextLabel.MeasureTextSize(TextLabel.text, maxWidth, VisualElement.MeasureMode.AtMost, 0, VisualElement.MeasureMode.Undefined);
                        givenWidth = textSize.x;
                        height = textSize.y;
                    }

                    // The fixed label width makes layout wrap as measured. The height is clamped
                    // and is also set as the label's max height.
                    TextLabel.style.width = givenWidth;
                    height = Mathf.Min(height, maxHeight);
                    TextLabel.style.maxHeight = maxHeight;

                    // Adds padding on both sides plus the text panel's inline margins.
                    CachedCalculatedTextTooltipSize = new Vector2(givenWidth + textPadding * 2, height + textPadding * 2)
                        + new Vector2(TextPanel.style.marginLeft.value.value + TextPanel.style.marginRight.value.value,
                                      TextPanel.style.marginTop.value.value + TextPanel.style.marginBottom.value.value);
                    IsCachedCalculatedTextTooltipSizeValid = true;
                }

                // Card and text sit side by side, so the widths add and the height is the taller
                // of the two.
                tooltipSize = new Vector2(tooltipSize.x + CachedCalculatedTextTooltipSize.x, Mathf.Max(tooltipSize.y, CachedCalculatedTextTooltipSize.y));
            }

            return tooltipSize;
        }


        protected override void AnchoringLeft()
        {
            TooltipPanel.style.flexDirection = FlexDirection.Row;
        }

        protected override void AnchoringRight()
        {
            TooltipPanel.style.flexDirection = FlexDirection.RowReverse;
        }

        /// <summary>
        /// Empty text hides the text panel and leaves the cache alone. The size then comes from the
        /// card alone.
        /// </summary>
        public void SetCard(CardView card)
        {
            CardControl.Update(card, false);

            if (string.IsNullOrEmpty(card.TooltipText))
            {
                TextPanel.style.display = DisplayStyle.None;
                return;
            }

            TextPanel.style.display = DisplayStyle.Flex;
            TextLabel.text = card.TooltipText;
            IsCachedCalculatedTextTooltipSizeValid = false;
        }

        /// <summary>
        /// The manipulator and the tooltip reference each other, so SetTooltip completes the link
        /// before the manipulator is attached.
        /// </summary>
        public CardTooltip AddTooltipTo(VisualElement visualElement)
        {
            var tooltipElement = new TooltipElement(this);
            var tooltip = new CardTooltip(this, tooltipElement);
            tooltipElement.SetTooltip(tooltip);

            visualElement.AddManipulator(tooltipElement);
            return tooltip;
        }

        /// <summary>
        /// Same wiring for a scene object. The added TooltipBehaviour needs the UI document and
        /// mouse service to ignore the pointer when it is over UI.
        /// </summary>
        public CardTooltip AddTooltipTo(GameObject gameObject)
        {
            var tooltipBehaviour = gameObject.AddComponent<TooltipBehaviour>();
            tooltipBehaviour.Initialise(UIDocument, UIMouseService, this);

            var tooltip = new CardTooltip(this, tooltipBehaviour);
            tooltipBehaviour.SetTooltip(tooltip);
            return tooltip;
        }
    }
}
