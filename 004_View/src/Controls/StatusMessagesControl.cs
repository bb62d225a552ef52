/*
 * Shows a variable number of status messages by keeping a growing pool of single-message child
 * controls, each with its own close button. StatusMessagesControl.Show creates children only when
 * the list is longer than the pool and reuses existing ones otherwise. It hides children past the
 * current count. Closing a child hides it and reports its slot position through MessageClosed.
 */
using System;
using System.Collections.Generic;
using Telmetra.Thronedream.View.Services;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

internal class StatusMessageControl : UIControl
{
    public event Action Closed;
    
    private readonly Label MessageLabel;

    public StatusMessageControl(IAudioHelper audioHelper) : base("StatusMessage", "status-message-control")
    {
        MessageLabel = Root.Q<Label>("message-label");
        
        Button closeButton = Root.Q<Button>("close-button");
        audioHelper.AddClickSound(closeButton);
        // The message hides itself before raising Closed, so listeners already see it hidden.
        closeButton.clicked += () =>
        {
            Hide();
            Closed?.Invoke();
        };
    }

    public void Show(string message)
    {
        MessageLabel.text = message;
        Show();
    }
}

public class StatusMessagesControl : UIControl
{
    public event Action<int> MessageClosed; 

    private readonly IAudioHelper AudioHelper;
    private readonly List<StatusMessageControl> MessageControls = new List<StatusMessageControl>();

    public StatusMessagesControl(IAudioHelper audioHelper) : base("StatusMessages", "status-messages-control")
    {
        AudioHelper = audioHelper;
    }

    public void Show(IReadOnlyList<string> messages)
    {
        for (int i = 0; i < messages.Count; ++i)
        {
            // The pool only grows. Children are never removed from Root, only hidden.
            if (i >= MessageControls.Count)
            {
                StatusMessageControl control = new StatusMessageControl(AudioHelper);
                Root.Add(control.Root);
                MessageControls.Add(control);

                // A for-loop variable is shared by every iteration, so it is copied here to give
                // each handler its own slot index.
                int idx = i;
                control.Closed += () =>
                {
                    // The reported index is the slot position, not the identity of the message
                    // shown in it.
                    MessageClosed?.Invoke(idx);
                };
            }

            MessageControls[i].Show(messages[i]);
        }

        // With 5 pooled controls and 3 messages, controls 3 and 4 are hidden.
        for (int i = messages.Count; i < MessageControls.Count; ++i)
        {
            MessageControls[i].Hide();
        }

        Show();
    }
}
