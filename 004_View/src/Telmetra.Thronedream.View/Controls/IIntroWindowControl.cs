/*
 * An intro window that is shown and hidden on demand and filled with portrait and intro image file
 * paths and texts.
 */
namespace Telmetra.Thronedream.View.Controls
{
    public interface IIntroWindowControl
    {
        void Show();
        void Hide();

        void Update(string pcPortraitFilePath, string pcName, string pcDescription, string introImageFilePath, string introText);
    }
}
