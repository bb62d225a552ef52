using System;
using Telmetra.Thronedream.View.Services;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    /// <summary>
    /// The bug report form: a description, submit and cancel, and the upload progress. After a caught error it also
    /// says so, and the report may then be sent without a description.
    /// </summary>
    public class BugReportingControl : UIControl
    {
        /// <summary>
        /// Raised with the description and, after a caught error, the callback that continues the game.
        /// </summary>
        public event Action<string, Action> Submitted;

        /// <summary>
        /// Raised with the callback that continues the game after a caught error, else null.
        /// </summary>
        public event Action<Action> Cancelled;

        private readonly TextField DescriptionTextField;
        private readonly Label AutomaticBugCatchLabel;
        private readonly ProgressBar ProgressBar;
        private readonly Button SubmitButton;
        private readonly Button CancelButton;

        private Action OnHandledCallback;

        public BugReportingControl(IAudioHelper audioHelper) : base("BugReporting", "bug-reporting-control")
        {
            DescriptionTextField = Root.Q<TextField>("description-text-field");
            AutomaticBugCatchLabel = Root.Q<Label>("automatic-bug-catch-label");
            ProgressBar = Root.Q<ProgressBar>("progress-bar");

            SubmitButton = Root.Q<Button>("submit-button");
            audioHelper.AddClickSound(SubmitButton);
            SubmitButton.clicked += () => Submitted?.Invoke(DescriptionTextField.value, OnHandledCallback);

            CancelButton = Root.Q<Button>("cancel-button");
            audioHelper.AddClickSound(CancelButton);
            CancelButton.clicked += () =>
            {
                var onHandledCallback = OnHandledCallback;
                Reset();
                Cancelled?.Invoke(onHandledCallback);
            };

            Reset();
            Hide();
        }

        public void ShowAutomaticBugCatchMessage(Action onHandledCallback)
        {
            OnHandledCallback = onHandledCallback;
            AutomaticBugCatchLabel.text = "An error occurred. Please describe what you were doing when it happened, or submit the report as it is.";
            AutomaticBugCatchLabel.style.display = DisplayStyle.Flex;
        }

        /// <summary>
        /// Shows the upload progress, from 0 to 1, and blocks the form while it runs.
        /// </summary>
        public void ShowProgressBar(float progress)
        {
            ProgressBar.style.display = DisplayStyle.Flex;
            ProgressBar.value = progress * ProgressBar.highValue;
            SubmitButton.SetEnabled(false);
            CancelButton.SetEnabled(false);
        }

        public void Reset()
        {
            OnHandledCallback = null;
            DescriptionTextField.value = string.Empty;
            AutomaticBugCatchLabel.style.display = DisplayStyle.None;
            ProgressBar.value = 0;
            ProgressBar.style.display = DisplayStyle.None;
            SubmitButton.SetEnabled(true);
            CancelButton.SetEnabled(true);
        }
    }
}
