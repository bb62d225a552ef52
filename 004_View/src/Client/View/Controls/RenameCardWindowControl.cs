/*
 * Window that lets the player rename a card, showing its picture, flavour text and a card tooltip
 * beside a text field. Pressing the confirm button, or Enter in the field, raises NameConfirmed
 * with the current text. The option toggle raises RenamingCharactersEnabled. Update loads a card
 * into the window and focuses the field, and the window starts hidden.
 */
using System;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using Microsoft.Extensions.DependencyInjection;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    internal class RenameCardWindowControl : WindowControl
    {
        public event Action<string> NameConfirmed;

        public event Action<bool> RenamingCharactersEnabled;

        public RenameCardWindowControl(
            IAudioHelper audioHelper,
            IImageCache imageCache,
            IMouseHandlerService mouseHandlerService,
            UIMouseService uiMouseService,
            CardTooltipControl cardTooltipControl,
            [FromKeyedServices("Root UI Document")] UIDocument uiDocument)
            : base(audioHelper, mouseHandlerService, uiMouseService, "RenameCardWindow", "rename-card-window-control", "window-panel", "minimize-button", uiDocument)
        {
            ImageCache = imageCache;

            ImageContainer = Root.Q<VisualElement>("image-container");
            DescriptionLabel = Root.Q<Label>("description-label");

            NameInput = Root.Q<TextField>("card-name-textfield");
            CardTooltip = cardTooltipControl.AddTooltipTo(ImageContainer);

            Root.Q<Button>("confirm-button").clicked += () => NameConfirmed?.Invoke(NameInput.value);

            // Handled in the bubble phase; stopping propagation keeps the Enter press from
            // reaching other handlers once the name is confirmed.
            NameInput.RegisterCallback<KeyDownEvent>(evt =>
            {
                if (evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter)
                {
                    evt.StopPropagation();
                    NameConfirmed?.Invoke(NameInput.value);
                }
            }, TrickleDown.NoTrickleDown);

            OptionToggle = Root.Q<Toggle>("option-toggle");
            // The toggle is inverted: checking it reports renaming as disabled, and Update sets it
            // to the opposite of isRenamingEnabled.
            OptionToggle.RegisterValueChangedCallback(evt => RenamingCharactersEnabled?.Invoke(!evt.newValue));

            Hide();
        }

        public void Update(CardView card, string name, bool isRenamingEnabled)
        {
            // Focusing the field and selecting all its text means the first keystroke replaces the
            // proposed name.
            NameInput.value = name;
            NameInput.Focus();
            NameInput.SelectAll();

            if (card.ImageFilePath == null)
            {
                ImageContainer.style.backgroundImage = null;
            }
            else
            {
                ImageContainer.style.backgroundImage = new StyleBackground(ImageCache.GetSprite(card.ImageFilePath));
            }

            DescriptionLabel.text = card.FlavourText;

            CardTooltip.SetCard(card);

            // The value is set without notification, so loading a card does not raise
            // RenamingCharactersEnabled.
            OptionToggle.SetValueWithoutNotify(!isRenamingEnabled);
        }

        private readonly IImageCache ImageCache;

        private readonly VisualElement ImageContainer;
        private readonly Label DescriptionLabel;
        private readonly TextField NameInput;
        private readonly Toggle OptionToggle;

        private readonly CardTooltip CardTooltip;
    }
}
