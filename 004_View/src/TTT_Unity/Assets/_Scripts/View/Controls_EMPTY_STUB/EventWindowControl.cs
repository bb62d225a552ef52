/*
 * Shows an event in a window: a title, text and optional artwork, plus a continue button. Clicking
 * the button plays a click sound and then raises ContinueButtonClicked. The window hides itself at
 * the end of construction, and Update fills in content without calling Show, so showing the window
 * is left to the caller.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    public class EventWindowControl : WindowControl
    {
        private readonly IImageCache ImageCache;
        private readonly VisualElement EventArtwork;
        private readonly Label EventText;
        private readonly Button ContinueButton;

        public event Action ContinueButtonClicked;

        public EventWindowControl(
            IAudioHelper audioHelper,
            IMouseHandlerService mouseHandlerService,
            IImageCache imageCache,
            UIMouseService uiMouseService,
            [FromKeyedServices("Root UI Document")] UIDocument uiDocument
            ) : base(audioHelper, mouseHandlerService, uiMouseService, "EventWindow", "event-window-control", "window-panel", "minimize-button", uiDocument)
        {
            ImageCache = imageCache;

            EventArtwork = Root.Q<VisualElement>("event-artwork");
            EventText = Root.Q<Label>("event-text");
            ContinueButton = Root.Q<Button>("continue-button");

            ContinueButton.clicked += () =>
            {
                audioHelper.PlayClickSound();
                ContinueButtonClicked?.Invoke();
            };

            Hide();
        }

        /// <summary>
        /// Uses the event's first choice text and first artwork, and showContinueButton toggles the
        /// button's display. A null artwork path only hides the artwork element, which keeps
        /// whatever image it last had.
        /// </summary>
        public void Update(EventView eventView, bool showContinueButton)
        {
            WindowTitleLabel.text = eventView.Title;
            EventText.text = eventView.FirstChoiceText;

            if (eventView.FirstArtworkFilePath == null)
            {
                EventArtwork.style.display = DisplayStyle.None;
            }
            else
            {
                EventArtwork.style.display = DisplayStyle.Flex;
                EventArtwork.style.backgroundImage = new StyleBackground(ImageCache.GetSprite(eventView.FirstArtworkFilePath));
            }

            ContinueButton.style.display = showContinueButton ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }
}
