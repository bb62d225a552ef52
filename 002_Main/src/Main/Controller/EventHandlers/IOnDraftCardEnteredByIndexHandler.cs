using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    /// <summary>
    /// Asynchronous hook for the pointer entering the draft card at idx.
    /// </summary>
    internal interface IOnDraftCardEnteredByIndexHandler
    {
        Task OnDraftCardEnteredByIndex(int idx);
    }
}
