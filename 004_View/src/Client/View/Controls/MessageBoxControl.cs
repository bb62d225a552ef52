/*
 * Shows a message with an OK button and an optional second button, either with callbacks or as an
 * awaitable result. Both entry points go through ConfigureMessageBox, which sets the texts and
 * stores the callbacks. The button handlers hide the box before invoking the stored callback. The
 * box starts hidden, and ShowAsync uses only its visibility to tell that it has been dismissed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telmetra.Thronedream.View.Services;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    public class MessageBoxControl : UIControl, IMessageBox
    {
        public MessageBoxControl(IAudioHelper audioHelper) : base("MessageBox", "message-box-control")
        {
            MessageLabel = Root.Q<Label>("message-label");

            OKButton = Root.Q<Button>("ok-button");
            audioHelper.AddClickSound(OKButton);
            OKButton.clicked += OnOkButtonClicked;

            CancelButton = Root.Q<Button>("cancel-button");
            audioHelper.AddClickSound(CancelButton);
            CancelButton.clicked += OnCancelButtonClicked;
            CancelButton.style.display = DisplayStyle.None;

            Hide();
        }

        public void Show(string message, string okButtonText, Action okCallback, string cancelButtonText, Action secondCallback)
        {
            ConfigureMessageBox(message, okButtonText, okCallback, cancelButtonText, secondCallback);
            Show();
        }

        public async Task<bool> ShowAsync(string message, string okButtonText, string cancelButtonText, CancellationToken token)
        {
            // The result starts as true and only the second button's callback flips it, so the box
            // being hidden by any other route also reports OK.
            bool clickedOK = true;
            ConfigureMessageBox(message, okButtonText, null, cancelButtonText, () => clickedOK = false);
            Show();

            // Polls after each yield until the box is hidden; a cancelled token throws
            // OperationCanceledException out of the loop.
            do
            {
                await Task.Yield();
                token.ThrowIfCancellationRequested();
            }
            while (this.IsVisible);

            return clickedOK;
        }

        private void ConfigureMessageBox(string message, string okButtonText, Action okCallback, string cancelButtonText, Action secondCallback)
        {
            // A null or empty caption falls back to the text OK.
            OKButton.text = string.IsNullOrEmpty(okButtonText) ? "OK" : okButtonText;
            OKCallback = okCallback;

            if (string.IsNullOrEmpty(cancelButtonText))
            {
                CancelButton.style.display = DisplayStyle.None;
            }
            else
            {
                CancelButton.style.display = DisplayStyle.Flex;
                CancelButton.text = cancelButtonText;
                SecondCallback = secondCallback;
            }

            MessageLabel.text = message;
        }

        private void OnOkButtonClicked()
        {
            Hide();
            OKCallback?.Invoke();
        }

        private void OnCancelButtonClicked()
        {
            Hide();
            SecondCallback?.Invoke();
        }

        private readonly Label MessageLabel;
        private readonly Button OKButton;
        private readonly Button CancelButton;
        private Action OKCallback;
        private Action SecondCallback;
    }
}
