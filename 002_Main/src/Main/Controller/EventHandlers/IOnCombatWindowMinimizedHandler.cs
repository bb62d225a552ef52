using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    /// <summary>
    /// Asynchronous hook run when the combat window is minimized.
    /// </summary>
    internal interface IOnCombatWindowMinimizedHandler
    {
        Task OnCombatWindowMinimized();
    }
}
