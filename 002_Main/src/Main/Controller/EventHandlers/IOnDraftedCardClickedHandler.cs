using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    /// <summary>
    /// Asynchronous hook for a click on the drafted card at draftedCardIdx.
    /// </summary>
    internal interface IOnDraftedCardClickedHandler
    {
        Task OnDraftedCardClicked(int draftedCardIdx);
    }
}
