/*
 * Draws a card (border color, background art, title, effect text and flavour text) and reports
 * left clicks and hover on it as events carrying the last card passed to Update. Update stores the
 * card, fills the labels and picks which of two effect labels is visible depending on whether
 * flavour text exists. UpdateCardHighlight recolours the same four borders that Update sets, so a
 * later Update replaces any highlight.
 */
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using System;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    internal class EventCardControl : UIControl
    {
        private readonly IImageCache ImageCache;
        private readonly AdvancedLabel TitleLabel;
        private readonly Label EffectsLabel;
        private readonly Label EffectsWithoutTextLabel;
        private readonly Label TextLabel;

        private CardView CardView;

        public event Action<CardView> Clicked;
        public event Action<CardView> MouseEntered;
        public event Action<CardView> MouseExited;

        public EventCardControl(
            IMouseHandlerService mouseHandlerService,
            IImageCache imageCache
            )
            : base("EventCard", "event-card-control")
        {
            ImageCache = imageCache;

            TitleLabel = Root.Q<AdvancedLabel>("title-label");
            EffectsLabel = Root.Q<Label>("effects-label");
            EffectsWithoutTextLabel = Root.Q<Label>("effects-without-text-label");
            TextLabel = Root.Q<Label>("text-label");

            var mouseHandler = mouseHandlerService.AddMouseHandler(Root);
            mouseHandler.OnMouseDown += v =>
            {
                // Button 0 is the left mouse button; clicks with other buttons raise nothing.
                if (v.button == 0)
                {
                    Clicked?.Invoke(CardView);
                }
            };
            mouseHandler.OnMouseEnter += v => MouseEntered?.Invoke(CardView);
            mouseHandler.OnMouseLeave += v => MouseExited?.Invoke(CardView);
        }

        public void Update(CardView cardView)
        {
            CardView = cardView;

            SetBorderColor(cardView.BorderColor);

            // A null path clears the background instead of asking the image cache for a sprite.
            if (cardView.ImageFilePath == null)
            {
                Root.style.backgroundImage = (Texture2D)null;
            }
            else
            {
                Root.style.backgroundImage = new StyleBackground(ImageCache.GetSprite(cardView.ImageFilePath));
            }

            TitleLabel.text = cardView.Name;
            // Both effect labels get the same text; the branch below decides which one is
            // displayed.
            EffectsLabel.text = cardView.Text;
            EffectsWithoutTextLabel.text = cardView.Text;
            TextLabel.text = cardView.FlavourText;

            // Empty or missing flavour text shows EffectsWithoutTextLabel and hides EffectsLabel,
            // otherwise the reverse, so exactly one of the two takes part in layout.
            if (string.IsNullOrEmpty(cardView.FlavourText))
            {
                EffectsLabel.style.display = DisplayStyle.None;
                EffectsWithoutTextLabel.style.display = DisplayStyle.Flex;
            }
            else
            {
                EffectsLabel.style.display = DisplayStyle.Flex;
                EffectsWithoutTextLabel.style.display = DisplayStyle.None;
            }
        }

        /// <summary>
        /// Applies one color to all four border sides of the root.
        /// </summary>
        private void SetBorderColor(StyleColor color)
        {
            Root.style.borderBottomColor = color;
            Root.style.borderLeftColor = color;
            Root.style.borderRightColor = color;
            Root.style.borderTopColor = color;
        }

        public void UpdateCardHighlight(Color color)
        {
            SetBorderColor(color);
        }
    }
}
