/*
 * One metrics row: an icon, a rich-text amount label and a text tooltip attached to the whole row.
 * The row remembers the last amount and per-turn values, so ModifyAmount can redraw the label
 * without a full Update.
 */
using System;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    internal class MetricsRowControl : UIControl
    {
        public MetricsRowControl(Sprite iconSprite, TextTooltipControl textTooltipControl) : base("MetricsRow", "metrics-row-control")
        {
            Icon = Root.Q<VisualElement>("icon");
            TextLabel = Root.Q<Label>("text-label");
            Icon.style.backgroundImage = new StyleBackground(iconSprite);
            Tooltip = textTooltipControl.AddTooltipTo(Root);
        }

        public void Update(int amount, int amountPerTurn, string tooltip)
        {
            Amount = amount;
            AmountPerTurn = amountPerTurn;
            TextLabel.text = $"{amount} <size=75%>({amountPerTurn:+#;-#;+0})</size>";
            Tooltip.SetText(tooltip);
        }

        /// <summary>
        /// Sets only the label and tooltip and leaves the stored amount as it was for later
        /// ModifyAmount calls.
        /// </summary>
        public void Update(string text, string tooltip)
        {
            TextLabel.text = text;
            Tooltip.SetText(tooltip);
        }

        public Vector2 GetIconCentreRaster()
        {
            // Adds half the resolved size to the icon's world-space top-left corner, so the result
            // is only meaningful after layout has run.
            return Icon.worldBound.position + new Vector2(Icon.resolvedStyle.width * 0.5f, Icon.resolvedStyle.height * 0.5f);
        }

        public void ModifyAmount(int delta)
        {
            // The amount is clamped at zero: an amount of 5 with a delta of -8 shows 0.
            Amount = Math.Max(0, Amount + delta);
            TextLabel.text = $"{Amount} <size=75%>({AmountPerTurn:+#;-#;+0})</size>";
        }

        private readonly VisualElement Icon;
        private readonly Label TextLabel;
        private readonly TextTooltip Tooltip;
        private int Amount;
        private int AmountPerTurn;
    }
}
