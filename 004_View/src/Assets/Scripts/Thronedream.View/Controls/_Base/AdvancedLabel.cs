/*
 * Label that rewrites icon and title tags into rich-text markup and can shrink its font until the
 * wrapped text fits its height. Setting text maps it and refits at once, and geometry changes also
 * trigger a refit. The font size first resolved becomes the baseline that each fit starts from,
 * and SetFontSize clears it so a new baseline is taken.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

[UxmlElement]
public partial class AdvancedLabel : Label
{
    /// <summary>
    /// Baseline font size captured on the first fit. Every fit restarts from it, so the text can
    /// grow back after it has shrunk.
    /// </summary>
    private float OriginalFontSize;
    private bool HasInitialized;

    public override string text
    {
        get => base.text;
        set
        {
            base.text = MapText(value);
            // Refits at once, because new text does not necessarily change the element's geometry
            // and so may not raise a geometry event.
            OnGeometryChanged(null);
        }
    }

    [UxmlAttribute("resize-text-to-fit")]
    public bool ResizeTextToFit
    {
        get => _ResizeTextToFit;
        set => _ResizeTextToFit = value;
    }

    private bool _ResizeTextToFit;

    public AdvancedLabel()
    {
        this.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
    }

    public AdvancedLabel(string text)
    {
        this.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        this.text = text;
    }

    public void SetFontSize(float fontSize)
    {
        style.fontSize = fontSize;
        // Clearing the flag makes the next fit take its baseline from the resolved style rather
        // than the previously captured size.
        HasInitialized = false;
        FitText();
    }

    private string MapText(string text)
    {
        if (text is null)
        {
            return text;
        }

        // Icon tags are mapped first, then title tags. For example "<title>Cost</title> 3<gold>"
        // becomes "<size=125%>Cost</size> 3" followed by the gold sprite tag.
        return EmbeddedIconTextMapper.MapText(text)
            .Replace("<title>", "<size=125%>")
            .Replace("</title>", "</size>");
    }

    private void OnGeometryChanged(GeometryChangedEvent evt)
    {
        FitText();
    }

    private void FitText()
    {
        if (!ResizeTextToFit)
        {
            return;
        }

        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        if (!HasInitialized)
        {
            OriginalFontSize = resolvedStyle.fontSize;
            HasInitialized = true;
        }

        float elementWidth = resolvedStyle.width;
        float elementHeight = resolvedStyle.height;

        float horizontalPadding = resolvedStyle.paddingLeft + resolvedStyle.paddingRight;
        float verticalPadding = resolvedStyle.paddingTop + resolvedStyle.paddingBottom;

        // Before layout the resolved size is NaN, and a box no larger than its padding leaves no
        // room, so fitting is skipped in both cases.
        if (float.IsNaN(elementWidth) || float.IsNaN(elementHeight) ||
            elementWidth <= horizontalPadding || elementHeight <= verticalPadding)
        {
            return;
        }

        float fontSize = OriginalFontSize;
        style.fontSize = fontSize;

        float availableWidth = elementWidth - horizontalPadding;
        float availableHeight = elementHeight - verticalPadding;

        var size = MeasureTextSize(text, availableWidth, MeasureMode.Exactly, availableHeight, MeasureMode.Undefined);

        // Width is fixed and height left unbounded, so the measured height shows how tall the
        // wrapped text is. The font drops one point per pass, for example from 20 to 17 after
        // three passes, and never goes below 1.
        while (size.y > availableHeight && fontSize > 1)
        {
            fontSize--;
            style.fontSize = fontSize;
            size = MeasureTextSize(text, availableWidth, MeasureMode.Exactly, availableHeight, MeasureMode.Undefined);
        }
    }
    
    public static class EmbeddedIconTextMapper
    {
        public static string MapText(string text)
        {
            if (text is null)
            {
                return text;
            }

            return text.Replace("<gold>", "<sprite name=\"metric-gold\">")
                .Replace("<supplies>", "<sprite name=\"metric-supplies\">")
                .Replace("<influence>", "<sprite name=\"metric-influence\">")
                .Replace("<strength>", "<sprite name=\"stat-strength\">")
                .Replace("<loyalty>", "<sprite name=\"stat-loyalty\">")
                .Replace("<defense>", "<sprite name=\"stat-defense\">")
                .Replace("<move>", "<sprite name=\"stat-move\">")
                .Replace("<control>", "<sprite name=\"stat-control\">")
                .Replace("<exert>", "<sprite name=\"embed-exert\">")
                .Replace("<combatadv>", "<sprite name=\"embed-combatadv\">")
                .Replace("<combatdisadv>", "<sprite name=\"embed-combatdisadv\">")
                .Replace("<rebuilds>", "<sprite name=\"embed-rebuilds\">")
                .Replace("<regenerates>", "<sprite name=\"embed-regenerates\">")
                .Replace("<turns>", "<sprite name=\"embed-turns\">");
        }
    }
}
