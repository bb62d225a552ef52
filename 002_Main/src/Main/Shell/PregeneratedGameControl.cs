/*
 * Binds one pregenerated game to a UI Toolkit element. The constructor looks up the portrait, name
 * and description elements and the select button in the control's root. Update then fills those
 * elements from a GameState. Clicking the button plays a click sound and raises Selected. The
 * portrait always comes through the image cache: either a default resource image, or the image
 * file found for the hero's image ID.
 */
using System;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.Main.Shell
{
    /// <summary>A pregenerated game offered in the New Game screen: its hero's portrait, name and description.</summary>
    internal class PregeneratedGameControl : UIControl
    {
        private readonly IUserDataParameters UserDataParameters;
        private readonly IImageCache ImageCache;

        private readonly VisualElement PortraitImage;
        private readonly Label NameLabel;
        private readonly Label DescriptionLabel;

        public event Action Selected;

        public PregeneratedGameControl(IAudioHelper audioHelper, IUserDataParameters userDataParameters, IImageCache imageCache)
            : base("PregeneratedGame", "pregenerated-game-control")
        {
            UserDataParameters = userDataParameters;
            ImageCache = imageCache;

            // Each element is looked up by name once. If a name is missing from the layout, Q
            // returns null and the first Update that writes to that field throws.
            PortraitImage = Root.Q<VisualElement>("portrait-image");
            NameLabel = Root.Q<Label>("name-label");
            DescriptionLabel = Root.Q<Label>("description-label");

            var selectButton = Root.Q<Button>("select-button");
            audioHelper.AddClickSound(selectButton);
            // The lambda reads Selected at click time, so handlers added after construction are
            // still called; with no handlers, a click does nothing.
            selectButton.clicked += () => Selected?.Invoke();
        }

        /// <summary>
        /// Can be called again to show a different game, since each call overwrites all three
        /// displayed values.
        /// </summary>
        public void Update(GameState game)
        {
            NameLabel.text = game.PCName;
            DescriptionLabel.text = game.PCDescription;
            // A null or empty PCImageID uses the default character resource. Otherwise the ID is
            // mapped to a file path under user data, and that file is loaded through the cache.
            PortraitImage.style.backgroundImage = string.IsNullOrEmpty(game.PCImageID)
                ? ImageCache.GetTexture("resource:UI/default_character")
                : ImageCache.GetTexture(UserDataParameters.GetImageFilePath(game.PCImageID));
        }
    }
}
