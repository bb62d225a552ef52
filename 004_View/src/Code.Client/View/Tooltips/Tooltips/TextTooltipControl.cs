/*
 * Text-only tooltip panel using the base BottomLeft anchor. SetText fills the label and marks the
 * size stale. CalculateTooltipSize finds a wrap width, sets it on the label, and caches the result
 * until the next SetText. AddTooltipTo wires a new TextTooltip to a UI element or a scene object.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.View.Services;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Tooltips.Tooltips
{
    public class TextTooltipControl : TooltipControl
    {
        private readonly Label TextLabel;

        private Vector2 CachedCalculatedTooltipSize;
        private bool IsCachedCalculatedTooltipSizeValid;

        public TextTooltipControl(
            IViewParameters viewParameters,
            IScalingService scalingService,
            UIMouseService uiMouseService,
            [FromKeyedServices("Root UI Document")] UIDocument uiDocument)
            : base(viewParameters, scalingService, uiMouseService, uiDocument, "TextTooltip", "text-tooltip-control")
        {
            TextLabel = Root.Q<Label>("text-label");

            Hide();
        }

        protected override Vector2 CalculateTooltipSize()
        {
            // Returning the cache avoids measuring the text again every frame while it is
            // unchanged.
            if (IsCachedCalculatedTooltipSizeValid)
                return CachedCalculatedTooltipSize;

            var minTooltipWidth = ViewParameters.Tooltip_Text_MinTooltipWidth;
            var widthIncrement = ViewParameters.Tooltip_Text_WidthIncrement;
            var textPadding = ViewParameters.Tooltip_Text_Padding;

            // Up to half the screen minus padding and the cursor gap. With 1920 wide and padding
            // 10, that is 960 - 20 - 8 = 932.
            var maxWidth = ScalingService.LogicalScreen.x * 0.5f - textPadding * 2 - Mathf.Abs(MouseOffsetX);
            var maxHeight = ScalingService.LogicalScreen.y * 0.5f - textPadding * 2 - Mathf.Abs(MouseOffsetY);

            Vector2 textSize;

            var givenWidth = minTooltipWidth;
            float height;

            // Height is measured before the width grows, so it is compared against the next width.
            // With minimum 200 and step 50, a height of 150 at 200 exceeds 250 × 9/16 ≈ 140.6, so
            // the loop goes on. A height of 120 at 250 fits 300 × 9/16 ≈ 168.8, so the loop stops
            // at 300.
            do
            {
                height = TextLabel.MeasureTextSize(TextLabel.text, givenWidth, VisualElement.MeasureMode.Exactly, 0, VisualElement.MeasureMode.Undefined).y;
                givenWidth += widthIncrement;
            }
            while (height > givenWidth * 9f / 16f && givenWidth <= maxWidth);

            // Widen further while the text fills each width at the same height. The first narrower
            // or taller measurement is taken as the final size.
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

            // Past the cap, fall back to measuring at the cap itself.
            if (givenWidth > maxWidth)
            {
                textSize = TextLabel.MeasureTextSize(TextLabel.text, maxWidth, VisualElement.MeasureMode.AtMost, 0, VisualElement.MeasureMode.Undefined);
                givenWidth = textSize.x;
                height = textSize.y;
            }

            // The height is clamped to the cap and is also set as the label's max height.
            TextLabel.style.width = givenWidth;
            height = Mathf.Min(height, maxHeight);
            TextLabel.style.maxHeight = maxHeight;

            CachedCalculatedTooltipSize = new Vector2(givenWidth + textPadding * 2, height + textPadding * 2);
            IsCachedCalculatedTooltipSizeValid = true;
            return  CachedCalculatedTooltipSize;
        }

        public void SetText(string text)
        {
            TextLabel.text = text;
            IsCachedCalculatedTooltipSizeValid = false;
        }

        public TextTooltip AddTooltipTo(VisualElement visualElement)
        {
            var tooltipElement = new TooltipElement(this);
            var tooltip = new TextTooltip(this, tooltipElement);
            tooltipElement.SetTooltip(tooltip);

            visualElement.AddManipulator(tooltipElement);
            return tooltip;
        }

        public TextTooltip AddTooltipTo(GameObject gameObject)
        {
            var tooltipBehaviour = gameObject.AddComponent<TooltipBehaviour>();
            tooltipBehaviour.Initialise(UIDocument, UIMouseService, this);

            var tooltip = new TextTooltip(this, tooltipBehaviour);
            tooltipBehaviour.SetTooltip(tooltip);
            return tooltip;
        }
    }
}
