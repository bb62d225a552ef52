/*
 * Copies one card to the clipboard as an image. A new card control is built from the card view and
 * scaled up inside a wrapper element. The wrapper goes to the clipboard service at a fixed 400 x
 * 560 size, and any failure is logged and rethrown.
 */
using Telmetra.Thronedream.View.Controls;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Services
{
    internal class CardClipboardService : MonoBehaviour, ICardClipboardService
    {
        private Mouse.IMouseHandlerService MouseHandlerService;

        private IImageCache ImageCache;
        private IViewParameters ViewParameters;
        private IClipboardService ClipboardService;

        public void Initialize(
            Mouse.IMouseHandlerService mouseHandlerService,
            IImageCache imageCache,
            IViewParameters viewParameters,
            IClipboardService clipboardService)
        {
            MouseHandlerService = mouseHandlerService;
            ImageCache = imageCache;
            ViewParameters = viewParameters;
            ClipboardService = clipboardService;
        }

        public async Task CopyCardViewToClipboardAsync(ViewModel.State.CardView cardView)
        {
            try
            {
                // A fresh control is built for each copy, so no card control that is already on
                // screen is changed.
                CardControl cardControl = new CardControl(MouseHandlerService, ImageCache, ViewParameters, null, null, false);
                cardControl.Update(cardView, false);

                // Wrap it in a VisualElement for better control
                VisualElement wrapper = new VisualElement();
                wrapper.Add(cardControl.Root);

                // Set up styles for better quality rendering
                cardControl.Root.style.transformOrigin = new StyleTransformOrigin(new TransformOrigin(0, 0));
                cardControl.Root.style.scale = new StyleScale(new Scale(new Vector2(2, 2))); // Render at 2x scale for better quality

                await ClipboardService.CopyVisualElementToClipboardAsync(wrapper, new Vector2Int(400, 560));
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to copy card to clipboard: {ex.Message}\n{ex.StackTrace}");
                // Rethrowing after logging lets the caller know the copy failed.
                throw;
            }
        }
    }
}
