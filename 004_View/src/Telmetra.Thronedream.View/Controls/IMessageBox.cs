using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.View.Controls
{
    public interface IMessageBox
    {
        void Show(string message, string okButtonText, Action okCallback, string cancelButtonText, Action secondCallback);

        /// <summary>
        /// Shows the message and waits until it is closed; true when OK was clicked.
        /// </summary>
        Task<bool> ShowAsync(string message, string okButtonText, string cancelButtonText, CancellationToken token);
    }
}
