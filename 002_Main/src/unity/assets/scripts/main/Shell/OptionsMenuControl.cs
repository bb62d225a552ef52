/*
 * Binds the options screen to UserSettings and the services it controls: UI size, effects volume,
 * zoom-animation behaviour and character renaming. Each control takes its starting value from
 * settings or the service when constructed, and each change writes to both the live service, where
 * one exists, and UserSettings. Initial values are set before the change callbacks are registered,
 * so setting them does not trigger a write. Show re-reads only the renaming toggle before
 * displaying the screen.
 */
using System;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using UnityEngine.UIElements;
using Logger = Telmetra.Thronedream.Utility.Logger;

namespace Telmetra.Thronedream.Main.Shell
{
    internal class OptionsMenuControl: UIControl, IShellControl
    {
        private readonly UserSettings UserSettings;
        private readonly Toggle AllowCharacterRenamingToggle;

        public OptionsMenuControl(
            IAudioHelper audioHelper,
            IAudioService audioService,
            IShellService shellService,
            IScalingService scalingService,
            UserSettings userSettings) : base("OptionsMenu", "options-menu-control")
        {
            UserSettings = userSettings;
            shellService.RegisterControl("OptionsMenu", this);

            var backButton = Root.Q<Button>("back-button");
            backButton.clicked += () =>
            {
                audioHelper.PlayClickSound();
                shellService.Back();
            };

            var sizeSlider = Root.Q<Slider>("ui-size-slider");

            // If this is on web, we don't have access to the screen size, so we
            // cannot change the scale - so disable it 
            if (scalingService.MaxScale <= 1)
            {
                // A maximum scale of 1 or less leaves no range, so the slider is fixed at 1 and
                // disabled.
                sizeSlider.lowValue = 1f;
                sizeSlider.highValue = 1f;
                sizeSlider.value = 1f;
                sizeSlider.SetEnabled(false);
            }
            else
            {
                sizeSlider.lowValue = 0f;
                sizeSlider.highValue = 100f;
                // Maps the saved scale into the 0–100 slider range, with 1 at 0 and MaxScale at
                // 100, and caps it at 100. For example, MaxScale 2 and UISize 1.5 give 50.
                sizeSlider.value = (Math.Min(1f, (userSettings.UISize - 1f) / (scalingService.MaxScale - 1f)) * 100f);
                sizeSlider.SetEnabled(true);
            }

            sizeSlider.RegisterValueChangedCallback(evt =>
            {
                // The inverse of the mapping above: with MaxScale 2, slider 50 gives 1 + 0.5 × 1 =
                // 1.5. The scale is applied live and also saved.
                var displayScale = 1f + (evt.newValue / 100f) * (scalingService.MaxScale - 1f);
                scalingService.CurrentScale = displayScale;
                userSettings.UISize = displayScale;
            });

            var volumeSlider = Root.Q<Slider>("volume-slider");
            // Volume is kept from 0 to 1 but shown from 0 to 100, so 0.8 appears as 80.
            volumeSlider.value = audioService.EffectsVolume * 100f;
            volumeSlider.RegisterValueChangedCallback(evt =>
            {
                var volume = evt.newValue / 100f;
                audioService.EffectsVolume = volume;
                userSettings.EffectsVolume = volume;
            });
            
            // The click sound plays once when the pointer releases the slider, not on every value
            // change while dragging.
            volumeSlider.RegisterCallback<PointerCaptureOutEvent>(evt =>
            {
                audioHelper.PlayClickSound();
            });

            var animateZoomToggle = Root.Q<Toggle>("animate-zoom-toggle");
            animateZoomToggle.value = userSettings.AnimationsCanChangeMapZoom;

            animateZoomToggle.RegisterValueChangedCallback(evt =>
            {
                audioHelper.PlayClickSound();
                userSettings.AnimationsCanChangeMapZoom = evt.newValue;
            });

            AllowCharacterRenamingToggle = Root.Q<Toggle>("allow-character-renaming-toggle");
            AllowCharacterRenamingToggle.value = userSettings.RenameCharacterCards;

            AllowCharacterRenamingToggle.RegisterValueChangedCallback(evt =>
            {
                audioHelper.PlayClickSound();
                userSettings.RenameCharacterCards = evt.newValue;
            });
        }

        public void Show(object args)
        {
            // Refreshed on each visit so the toggle matches the current setting. The other
            // controls keep the values they had when constructed.
            AllowCharacterRenamingToggle.value = UserSettings.RenameCharacterCards;
            Show();
        }
    }
}
