/*
 * Contract for reacting asynchronously to a click on a story continuation, given by its index.
 */
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    internal interface IOnStoryContinuationClickedHandler
    {
        Task OnStoryContinuationClicked(int continuationIdx);
    }
}
