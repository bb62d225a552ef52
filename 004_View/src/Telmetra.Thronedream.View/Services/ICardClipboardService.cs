/*
 * Copies a card's view to the clipboard, completing asynchronously.
 */
using System.Threading.Tasks;
using Telmetra.Thronedream.ViewModel.State;

namespace Telmetra.Thronedream.View.Services
{
    public interface ICardClipboardService
    {
        Task CopyCardViewToClipboardAsync(CardView cardView);
    }
}
