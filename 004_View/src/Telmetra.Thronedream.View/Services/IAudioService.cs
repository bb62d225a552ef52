/*
 * Plays named sound effects at an adjustable effects volume.
 */
namespace Telmetra.Thronedream.View.Services
{
    public interface IAudioService
    {
        float EffectsVolume { get; set; }

        void PlayEffect(string clipName);
    }
}
