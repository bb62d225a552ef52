/*
 * Registers screens under names, navigates to one by name with optional arguments, and goes back.
 */
namespace Telmetra.Thronedream.Main.Shell
{
    internal interface IShellService
    {
        void RegisterControl(string shellControlName, IShellControl control);
        void NavigateTo(string shellControlName, object args = null);
        void Back();
    }
}
