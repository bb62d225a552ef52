/*
 * Contract for reacting asynchronously when the player confirms a name.
 */
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    internal interface IOnNameConfirmedHandler
    {
        Task OnNameConfirmed(string name);
    }
}
