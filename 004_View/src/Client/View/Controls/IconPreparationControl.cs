/*
 * Renders a square icon tile from a template, with up to two tinted symbols, a filled background
 * and one or two nested rounded borders. The constructor loads the shared style sheet and looks up
 * the five named elements once. Update then restyles all of them on every call, so it can be
 * called again with new values. The border width passed to Update is a total that is split between
 * the inner and outer border. SetBorder applies one colour, radius and width to all four sides of
 * an element.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    internal class IconPreparationControl : UIControl
    {
        public IconPreparationControl() : base("IconPreparation", "icon-preparation-control")
        {
            StyleSheet styleSheet = Resources.Load<StyleSheet>("ThronedreamUSS");
            Root.styleSheets.Add(styleSheet);

            OuterBorder = Root.Q<VisualElement>("outer-border");
            Background = Root.Q<VisualElement>("background");
            IconImage = Root.Q<VisualElement>("icon-image");
            IconImageRight = Root.Q<VisualElement>("icon-image-right");
            Overlay = Root.Q<VisualElement>("overlay");
        }

        public void Update(Sprite icon, int borderRadius, int totalBorderWidth, Color symbolColor, Color backgroundColor, Color innerBorderColor, Color outerBorderColor, Sprite rightIcon, Color rightSymbolColor)
        {
            IconImage.style.backgroundImage = new StyleBackground(icon);
            IconImage.style.unityBackgroundImageTintColor = symbolColor;

            // When the outer border colour is clear, the inner border takes the whole width;
            // otherwise each border gets half. A total of 8 gives an inner width of 8 and no outer
            // border, or 4 and 4.
            float innerBorderWidth = totalBorderWidth * (outerBorderColor == Color.clear ? 1f : 0.5f);
            Background.style.backgroundColor = backgroundColor;
            SetBorder(Background, innerBorderColor, borderRadius, innerBorderWidth);

            OuterBorder.style.backgroundColor = outerBorderColor;
            SetBorder(OuterBorder, outerBorderColor, borderRadius, outerBorderColor == Color.clear ? 0f : innerBorderWidth);

            // The overlay keeps the same corner radius so it follows the rounded shape, but it
            // never draws a border.
            SetBorder(Overlay, Color.clear, borderRadius, 0f);

            if (rightIcon == null)
            {
                IconImage.style.borderRightWidth = 0f;
                IconImageRight.style.display = DisplayStyle.None;
            }
            else
            {
                // This is integer division: a total of 8 leaves 2 pixels on each side of the split
                // between the two icons, and a total of 6 leaves 1.
                IconImage.style.borderRightWidth = totalBorderWidth / 4;
                IconImageRight.style.display = DisplayStyle.Flex;
                IconImageRight.style.backgroundImage = new StyleBackground(rightIcon);
                IconImageRight.style.unityBackgroundImageTintColor = rightSymbolColor;
                IconImageRight.style.borderLeftWidth = totalBorderWidth / 4;
            }
        }

        private void SetBorder(VisualElement visualElement, Color color, float radius, float width)
        {
            visualElement.style.borderTopColor = color;
            visualElement.style.borderRightColor = color;
            visualElement.style.borderBottomColor = color;
            visualElement.style.borderLeftColor = color;

            visualElement.style.borderTopLeftRadius = radius;
            visualElement.style.borderTopRightRadius = radius;
            visualElement.style.borderBottomLeftRadius = radius;
            visualElement.style.borderBottomRightRadius = radius;

            visualElement.style.borderTopWidth = width;
            visualElement.style.borderRightWidth = width;
            visualElement.style.borderBottomWidth = width;
            visualElement.style.borderLeftWidth = width;
        }

        private readonly VisualElement OuterBorder;
        private readonly VisualElement Background;
        private readonly VisualElement IconImage;
        private readonly VisualElement IconImageRight;
        private readonly VisualElement Overlay;
    }
}
