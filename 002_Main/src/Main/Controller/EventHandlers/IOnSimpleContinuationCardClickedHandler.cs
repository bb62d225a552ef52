/*
 * Contract for reacting asynchronously to a click on a simple continuation card, given by its
 * index.
 */
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    internal interface IOnSimpleContinuationCardClickedHandler
    {
        Task OnSimpleContinuationCardClicked(int idx);
    }
}
