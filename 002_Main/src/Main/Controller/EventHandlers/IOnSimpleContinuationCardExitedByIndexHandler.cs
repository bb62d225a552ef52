/*
 * Contract for reacting asynchronously when the pointer leaves a simple continuation card, given
 * by its index.
 */
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    internal interface IOnSimpleContinuationCardExitedByIndexHandler
    {
        Task OnSimpleContinuationCardExitedByIndex(int idx);
    }
}
