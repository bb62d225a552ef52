using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    /// <summary>
    /// Asynchronous hook for the pointer leaving the draft card at idx.
    /// </summary>
    internal interface IOnDraftCardExitedByIndexHandler
    {
        Task OnDraftCardExitedByIndex(int idx);
    }
}
