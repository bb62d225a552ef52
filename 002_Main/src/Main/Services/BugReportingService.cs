/*
 * Drives bug reports through Unity's User Reporting service. StartAsync initializes Unity Services
 * and configures the reporting client, and it has to finish before reports are gathered.
 * CollectBugReport clears any ongoing report, takes a screenshot, attaches the last save and the
 * player log, then shows the bug-reporting control. The control's Submitted and Cancelled events,
 * subscribed in the constructor, lead to Submit, which sends the report with progress, or to
 * clearing it. A non-null onHandledCallback marks a crash-triggered report and changes both the
 * prompts and the closing message.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Unity.Services.Core;
using Unity.Services.UserReporting;
using Unity.Services.UserReporting.Client;
using UnityEngine;

namespace Telmetra.Thronedream.Main
{
    internal class BugReportingService : IBugReportingService
    {
        private readonly IMessageBox MessageBox;
        private readonly BugReportingControl BugReportingControl;
        private readonly IUnityDataParameters UnityDataParameters;

        public BugReportingService(
            IMessageBox messageBox,
            BugReportingControl bugReportingControl,
            IUnityDataParameters unityDataParameters)
        {
            MessageBox = messageBox;
            BugReportingControl = bugReportingControl;
            UnityDataParameters = unityDataParameters;

            BugReportingControl.Submitted += Submit;
            // Clears the report being built so its screenshot and attachments do not carry into
            // the next one, then runs the crash callback if one came with the cancel.
            BugReportingControl.Cancelled += c =>
            {
                UserReportingService.Instance.ClearOngoingReport();
                BugReportingControl.Hide();
                c?.Invoke();
            };
        }

        public async Task StartAsync()
        {
            // Configure runs only after Unity Services has finished initializing.
            await UnityServices.InitializeAsync();

            var configuration = new UserReportingClientConfiguration(5, 5, 60, 1, MetricsGatheringMode.Legacy);
            UserReportingService.Instance.Configure(configuration, null);
        }

        public Task StartBugReportAsync(string lastSaveFilePath)
        {
            return CollectBugReport(lastSaveFilePath);
        }

        public async Task SuggestReportOnCrashAsync(string lastSaveFilePath, Action onHandledCallback)
        {
            // The callback is what marks a crash-triggered report, so a null one is refused
            // instead of turning this into a manual report.
            if (onHandledCallback == null)
            {
                throw new ArgumentNullException(nameof(onHandledCallback));
            }

            await CollectBugReport(lastSaveFilePath, onHandledCallback);
        }

        private async Task CollectBugReport(string lastSaveFilePath, Action? onHandledCallback = null)
        {
            // Drops any earlier report before capturing a 960x540 screenshot for the new one.
            UserReportingService.Instance.ClearOngoingReport();
            UserReportingService.Instance.TakeScreenshot(960, 540, null);

            // The save is attached only when a path was given and the file is present, so starting
            // a report with no save made yet still works.
            if (!string.IsNullOrEmpty(lastSaveFilePath) && File.Exists(lastSaveFilePath))
            {
                UserReportingService.Instance.AddAttachmentToReport("Last Save File", Path.GetFileName(lastSaveFilePath), File.ReadAllBytes(lastSaveFilePath), "application/json");
            }

            string playerLog = UnityDataParameters.PlayerLog;
            if (File.Exists(playerLog))
            {
                // FileShare.ReadWrite lets the log be opened while the running player still holds
                // it open for writing.
                using (FileStream fs = new FileStream(playerLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] bytes = new byte[fs.Length];
                    fs.Read(bytes, 0, bytes.Length);
                    UserReportingService.Instance.AddAttachmentToReport("Player Log", Path.GetFileName(playerLog), bytes, "text/plain");
                }
            }

            await Task.Yield();
            await Task.Yield();

            BugReportingControl.Show();

            // Only the crash path shows the extra message, which carries the callback along.
            if (onHandledCallback != null)
            {
                BugReportingControl.ShowAutomaticBugCatchMessage(onHandledCallback);
            }
        }

        private void Submit(string bugReport, Action? onHandledCallback = null)
        {
            // An empty description is refused only for manual reports; crash-triggered ones may be
            // sent without text.
            if (string.IsNullOrEmpty(bugReport) && onHandledCallback == null)
            {
                MessageBox.Show("Please provide a description of the bug.", "OK", null, null, null);
                return;
            }

            UserReportingService.Instance.CreateNewUserReport(null);

            string summary;
            // Summary rules: empty becomes "-", and text over 32 characters is cut to 32 plus
            // "...". A 40-character description therefore becomes a 35-character summary, while
            // the full text still goes into the description.
            if (string.IsNullOrEmpty(bugReport))
            {
                summary = "-";
            }
            else if (bugReport.Length > 32)
            {
                summary = bugReport.Substring(0, 32) + "...";
            }
            else
            {
                summary = bugReport;
            }

            UserReportingService.Instance.SetReportSummary(summary);
            UserReportingService.Instance.SetReportDescription(bugReport);

            BugReportingControl.ShowProgressBar(0);
            UserReportingService.Instance.SendUserReport(
                (float p) => { BugReportingControl.ShowProgressBar(p); },
                (bool success) =>
                {
                    // Runs on completion whether or not sending succeeded. The report is cleared
                    // and the control reset and hidden before any message, and a crash callback
                    // takes the place of the success or failure box.
                    UserReportingService.Instance.ClearOngoingReport();
                    BugReportingControl.Reset();
                    BugReportingControl.Hide();

                    if (onHandledCallback != null)
                    {
                        onHandledCallback();
                    }
                    else if (success)
                    {
                        MessageBox.Show("Bug report submitted. Thank you.", "OK", null, null, null);
                    }
                    else
                    {
                        MessageBox.Show("Failed to submit bug report. Please try again.", "OK", null, null, null);
                    }
                });
        }
    }
}
