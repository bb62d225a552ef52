/*
 * Contract for reacting asynchronously when the pointer enters a simple continuation card, given
 * by its index.
 */
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    internal interface IOnSimpleContinuationCardEnteredByIndexHandler
    {
        Task OnSimpleContinuationCardEnteredByIndex(int idx);
    }
}
