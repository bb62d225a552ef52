/*
 * An internal service with one parameterless Update method that returns nothing.
 */
namespace Telmetra.Thronedream.Main
{
    internal interface IKeyboardShortcutService
    {
        void Update();
    }
}
