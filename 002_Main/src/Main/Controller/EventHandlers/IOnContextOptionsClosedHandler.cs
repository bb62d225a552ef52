using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    /// <summary>
    /// Asynchronous hook run when the context options are closed.
    /// </summary>
    internal interface IOnContextOptionsClosedHandler
    {
        Task OnContextOptionsClosed();
    }
}
