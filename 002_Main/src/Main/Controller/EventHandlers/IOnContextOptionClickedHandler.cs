using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    /// <summary>
    /// Asynchronous hook for a click on the context option at idx.
    /// </summary>
    internal interface IOnContextOptionClickedHandler
    {
        Task OnContextOptionClicked(int idx);
    }
}
