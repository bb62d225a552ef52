/*
 * Starts bug reporting, and either opens a report or offers one after a crash, given the last save
 * file's path.
 */
using System;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main
{
    internal interface IBugReportingService
    {
        Task StartAsync();
        Task StartBugReportAsync(string lastSaveFilePath);
        Task SuggestReportOnCrashAsync(string lastSaveFilePath, Action onHandledCallback);
    }
}
