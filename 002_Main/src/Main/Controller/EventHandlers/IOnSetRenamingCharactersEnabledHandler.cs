/*
 * Contract for reacting asynchronously when renaming characters is switched on or off.
 */
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    internal interface IOnSetRenamingCharactersEnabledHandler
    {
        Task OnSetRenamingCharactersEnabled(bool enabled);
    }
}
