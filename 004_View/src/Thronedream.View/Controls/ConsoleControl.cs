/*
 * A text console: output is appended to one label in a scroll view and trimmed to a character cap.
 * Pressing Return in the input field raises OnInputEntered with the field's text. Focus, caret
 * moves and scrolling are deferred so they run after UI Toolkit has handled the current event or
 * layout.
 */
using System;
using System.Threading.Tasks;
using Telmetra.Thronedream.View.Services;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

public class ConsoleControl : UIControl
{
    /// <summary>
    /// Cap on kept history. AppendText drops whole leading lines until the rest fits, then prepends
    /// a notice, so the label can exceed this by the notice's length.
    /// </summary>
    private const int MaximumConsoleHistoryInChars = 49152;
    
    private readonly ScrollView ConsoleTextArea;
    private readonly Label TextLabel;
    private readonly TextField InputField;

    public event Action<string>? OnInputEntered;
    
    public ConsoleControl()
        : base("Console", "console-control")
    {
        ConsoleTextArea = Root.Q<ScrollView>("console-text-area");
        TextLabel = Root.Q<Label>("text-label");
        InputField = Root.Q<TextField>("input-field");
        
        // Keeps the console visibly focused
        InputField.textSelection.selectAllOnFocus = false;
        InputField.textSelection.selectAllOnMouseUp = false;

        // The console captures all keys, including "enter" and the backticks when it's visible.
        // We register an event handler to process it ourselves so we can submit the input field text when "enter" is pressed.
        InputField.RegisterCallback<KeyDownEvent>(e =>
        {
            if (e.keyCode == KeyCode.Return)
            {
                // Stopped during trickle-down so the field never receives Return. The field's
                // value is not cleared here.
                e.StopPropagation();
                
                OnInputEntered?.Invoke(InputField.value);
                
                FocusInputFieldWithDelay();
            }
        }, TrickleDown.TrickleDown);
        
        Hide();
    }

    public override void Show()
    {
        base.Show();
        ScrollToBottom();
        FocusInputFieldWithDelay();
    }
    
    public void SetInputFieldValue(string value)
    {
        InputField.value = value;
        // Caret and selection anchor both move to the end a few milliseconds later, so the new
        // value ends up unselected with the caret after it.
        InputField.schedule
            .Execute(() =>
            {
                InputField.textSelection.cursorIndex = value.Length; 
                InputField.textSelection.selectIndex = value.Length;
            })
            .ExecuteLater(5);
    }

    public void AppendText(string text)
    {
        var newText = TextLabel.text;
        newText += text;

        if (newText.Length > MaximumConsoleHistoryInChars)
        {
            var indexOfNewline = newText.IndexOf('\n');
        
            // Walks to the first newline after which at most the cap remains, so the kept text
            // starts on a line boundary. E.g. 50000 chars with newlines at 10 and 900: 49990 is
            // over 49152 but 49100 is not, so text from index 901 on is kept. If no newline
            // qualifies, the last 49152 chars are kept, possibly starting mid-line.
            while (indexOfNewline != -1 && newText.Length - indexOfNewline > MaximumConsoleHistoryInChars)
            {
                indexOfNewline = newText.IndexOf('\n', indexOfNewline + 1);
            }

            newText = indexOfNewline != -1 ? 
                newText[(indexOfNewline + 1)..] : 
                newText[^MaximumConsoleHistoryInChars..];
            
            newText = "... Snipped previous console output ...\n\n" + newText;
        }
        
        TextLabel.text = newText;
        
        ScrollToBottom();
    }

    private void ScrollToBottom()
    {
        // Hack to scroll down after the layout has changed
        ConsoleTextArea.schedule
            .Execute(() =>
            {
                ConsoleTextArea.verticalScroller.value = ConsoleTextArea.verticalScroller.highValue;
            })
            .ExecuteLater(0);
    }

    private async Task FocusInputFieldWithDelay()
    {
        await Task.Delay(50);
        InputField.Focus();
    }
}
