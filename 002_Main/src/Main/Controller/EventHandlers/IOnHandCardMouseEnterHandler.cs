/*
 * Asynchronous hook for the pointer entering a card in the hand.
 */
using Telmetra.Thronedream.Model.Cards;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller.EventHandlers
{
    internal interface IOnHandCardMouseEnterHandler
    {
        Task OnHandCardMouseEnter(Card card);
    }
}
