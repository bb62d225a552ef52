/*
 * Shows one card's effect as a row of thumbnail, card name and effect text, with tooltips on both
 * the thumbnail and the effect text. The constructor looks up the child elements and attaches the
 * tooltips. When a mouse handler service is given, it also forwards hover enter and leave on the
 * root to MouseEntered and MouseExited. Update fills the row and sets the card that those
 * callbacks report.
 */
using System;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine.Assertions;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    internal class EffectFromCardControl : UIControl
    {
        public readonly VisualElement CardThumbnail;
        private readonly IImageCache ImageCache;
        private readonly Label NameLabel;
        private readonly AdvancedLabel EffectLabel;
        private readonly CardTooltip CardTooltip;
        private readonly TextTooltip EffectTooltip;

        /// <summary>
        /// Set by Update, so hover callbacks pass the card last shown, which is null before the
        /// first Update.
        /// </summary>
        private CardView CardView;

        public Action<CardView> MouseEntered;
        public Action<CardView> MouseExited;

        public EffectFromCardControl(
            IImageCache imageCache,
            IMouseHandlerService mouseHandlerService,
            TextTooltipControl textTooltipControl,
            CardTooltipControl cardTooltipControl
            )
            : base("EffectFromCard", "effect-from-card-control")
        {
            ImageCache = imageCache;

            CardThumbnail = Root.Q<VisualElement>("card-thumbnail");
            NameLabel = Root.Q<Label>("name-label");
            EffectLabel = Root.Q<AdvancedLabel>("effect-label");

            CardTooltip = cardTooltipControl.AddTooltipTo(CardThumbnail);
            EffectTooltip = textTooltipControl.AddTooltipTo(EffectLabel);

            // With no mouse handler service the row still displays and shows its tooltips, but
            // MouseEntered and MouseExited are never raised.
            if (mouseHandlerService == null)
                return;

            var mouseHandler = mouseHandlerService.AddMouseHandler(Root);

            mouseHandler.OnMouseEnter += v => MouseEntered?.Invoke(CardView);
            mouseHandler.OnMouseLeave += v => MouseExited?.Invoke(CardView);
        }

        public void Update(CardEffectView cardEffect)
        {
            CardView = cardEffect.Card;
            CardThumbnail.style.backgroundImage = new StyleBackground(ImageCache.GetSprite(cardEffect.Card.ImageFilePath));
            NameLabel.text = cardEffect.Card.Name;
            EffectLabel.text = cardEffect.EffectDescription;
            CardTooltip.SetCard(cardEffect.Card);
            EffectTooltip.SetText(cardEffect.EffectPlayerExplanation);
        }
    }
}
