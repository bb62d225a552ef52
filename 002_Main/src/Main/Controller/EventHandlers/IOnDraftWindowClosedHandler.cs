using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    /// <summary>
    /// Asynchronous hook run when the draft window is closed.
    /// </summary>
    internal interface IOnDraftWindowClosedHandler
    {
        Task OnDraftWindowClosed();
    }
}
