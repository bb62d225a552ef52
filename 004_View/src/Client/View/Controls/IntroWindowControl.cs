/*
 * Fills an intro window with the player character's portrait and description, plus an intro
 * picture with its story text. The constructor looks up the display elements once from the window
 * template. Update rewrites every one of them on each call and fetches sprites through the image
 * cache.
 */
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    internal class IntroWindowControl : WindowControl, IIntroWindowControl
    {
        public IntroWindowControl(IAudioHelper audioHelper, IMouseHandlerService mouseHandlerService, IImageCache imageCache, UIMouseService uiMouseService)
            : base(audioHelper, mouseHandlerService, uiMouseService, "IntroWindow", "intro-window-control", "window-panel", null, null)
        {
            ImageCache = imageCache;

            PlayerPortraitContainer = Root.Q<VisualElement>("player-portrait-container");
            PlayerDescriptionLabel = Root.Q<Label>("player-description-label");

            IntroImageContainer = Root.Q<VisualElement>("intro-image-container");
            IntroTextLabel = Root.Q<Label>("intro-text-label");
        }

        public void Update(string pcPortraitFilePath, string pcName, string pcDescription, string introImageFilePath, string introText)
        {
            // A null or empty path clears the image instead of asking the cache for a sprite, so a
            // portrait from an earlier call does not stay on screen.
            if (string.IsNullOrEmpty(pcPortraitFilePath))
            {
                PlayerPortraitContainer.style.backgroundImage = null;
            }
            else
            {
                PlayerPortraitContainer.style.backgroundImage = new StyleBackground(ImageCache.GetSprite(pcPortraitFilePath));
            }

            // Name and description are joined into one sentence, so an empty description leaves
            // only the protagonist sentence followed by a space.
            PlayerDescriptionLabel.text = $"Our story's protagonist is {pcName}. {pcDescription}";

            if (string.IsNullOrEmpty(introImageFilePath))
            {
                IntroImageContainer.style.backgroundImage = null;
            }
            else
            {
                IntroImageContainer.style.backgroundImage = new StyleBackground(ImageCache.GetSprite(introImageFilePath));
            }

            IntroTextLabel.text = introText;
        }

        private readonly IImageCache ImageCache;

        private readonly VisualElement PlayerPortraitContainer;
        private readonly Label PlayerDescriptionLabel;
        private readonly VisualElement IntroImageContainer;
        private readonly Label IntroTextLabel;
        private readonly Button ContinueButton;
    }
}
