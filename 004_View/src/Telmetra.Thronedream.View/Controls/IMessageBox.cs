using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.View.Controls
{
    public interface IMessageBox
    {
        void Show(string message, string okButtonText = null, Action okCallback = null, string cancelButtonText = null, Action secondCallback = null);

        /// <summary>
        /// Shows the message and waits until it is closed; true when OK was clicked.
        /// Asked without button texts it is a confirmation: OK or Cancel.
        /// </summary>
        Task<bool> ShowAsync(string message, string okButtonText = null, string cancelButtonText = "Cancel", CancellationToken token = default);
    }
}
