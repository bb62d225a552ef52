/*
 * Asynchronous hook for the pointer entering the board cell at pos.
 */
using Telmetra.Thronedream.Core;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    internal interface IOnCellMouseEnterHandler
    {
        Task OnCellMouseEnter(BoardPos pos);
    }
}
