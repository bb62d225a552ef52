/*
 * Hooks the click sound onto buttons and toggles, or plays it directly.
 */
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Services
{
    public interface IAudioHelper
    {
        void AddClickSound(Button button);

        void AddClickSound(Toggle toggle);

        void PlayClickSound();
    }
}
