/*
 * Gives UI Toolkit buttons and toggles a click sound. Button clicks and toggle value changes each
 * call PlayClickSound, which passes one fixed resource path to the injected audio service's
 * PlayEffect.
 */
using Telmetra.Thronedream.ViewModel.State;
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Services
{
    internal class AudioHelper : IAudioHelper
    {
        private const string ClickSoundPath = "Audio/Effects/default-click";

        private readonly IAudioService AudioService;

        public AudioHelper(IAudioService audioService)
        {
            AudioService = audioService;
        }

        public void AddClickSound(Button button)
        {
            // The same method-group handler is removed before it is added, so calling this twice
            // on one button still plays only one sound per click.
            button.UnregisterCallback<ClickEvent>(OnButtonClick);
            button.RegisterCallback<ClickEvent>(OnButtonClick);
        }

        public void AddClickSound(Toggle toggle)
        {
            toggle.UnregisterCallback<ChangeEvent<bool>>(c => PlayClickSound());
            toggle.RegisterCallback<ChangeEvent<bool>>(c => PlayClickSound());
        }

        public void PlayClickSound()
        {
            AudioService.PlayEffect(ClickSoundPath);
        }

        private void OnButtonClick(ClickEvent evt)
        {
            PlayClickSound();
        }


    }
}
