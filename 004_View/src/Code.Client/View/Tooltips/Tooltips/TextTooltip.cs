/*
 * A text tooltip that shows only when its text is non-empty. Both SetText overloads store the text
 * and call OnUpdate so that a showing tooltip is redrawn.
 */
using Telmetra.Thronedream.Utility;

namespace Telmetra.Thronedream.View.Tooltips.Tooltips
{
    public class TextTooltip : Tooltip<TextTooltipControl>
    {
        private string Text;

        public TextTooltip(TextTooltipControl textTooltipControl, ITooltipManager tooltipManager) 
            : base(textTooltipControl, tooltipManager)
        {
        }

        public override void ShowTooltip()
        {
            if (!string.IsNullOrEmpty(Text))
            {
                TooltipControl.ShowTooltip(this);
                TooltipControl.SetText(Text);
            }
        }

        public void SetText(string text)
        {
            Text = text;
            OnUpdate();
        }

        public void SetText(string title, string body)
        {
            // The title is drawn in rich text at 125% size in the primary text colour, with a
            // blank line before the body.
            Text = $"<size=125%><color={StyleConstants.PrimaryTextColor.ToHexString()}>{title}</color></size>\n\n{body}";
            OnUpdate();
        }
    }
}
