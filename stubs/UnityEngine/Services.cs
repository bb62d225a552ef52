// Stand-in for Unity Services (Core and User Reporting): bug reports are written to a folder, one sub-folder per report.
using UnityEngine;

namespace Unity.Services.Core {
    public static class UnityServices {
        public static ServicesInitializationState State { get; private set; }

        /// <summary>
        /// State jumps straight to Initialized and the task is already complete, whereas Unity's
        /// call starts an asynchronous initialization of the services.
        /// </summary>
        public static Task InitializeAsync() {
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }

    public enum ServicesInitializationState { Uninitialized, Initializing, Initialized }
}

namespace Unity.Services.UserReporting.Client {
    public interface IUserReportingPlatform { }
}

namespace Unity.Services.UserReporting {
    using Unity.Services.UserReporting.Client;

    public enum MetricsGatheringMode { Legacy = 0, Automatic = 1, Manual = 2, Disabled = 3 }

    public class UserReportingClientConfiguration {
        public UserReportingClientConfiguration(int maximumEventCount = 100, int maximumMeasureCount = 300, int framesPerMeasure = 60,
            int maximumScreenshotCount = 10, MetricsGatheringMode metricsGatheringMode = MetricsGatheringMode.Automatic) {
            MaximumEventCount = maximumEventCount;
            MaximumMeasureCount = maximumMeasureCount;
            FramesPerMeasure = framesPerMeasure;
            MaximumScreenshotCount = maximumScreenshotCount;
            MetricsGatheringMode = metricsGatheringMode;
        }

        public int MaximumEventCount { get; }
        public int MaximumMeasureCount { get; }
        public int FramesPerMeasure { get; }
        public int MaximumScreenshotCount { get; }
        public MetricsGatheringMode MetricsGatheringMode { get; }
    }

    public class UserReportAttachment {
        public string Title { get; init; }
        public string FileName { get; init; }
        public byte[] Data { get; init; }
        public string MediaType { get; init; }
    }

    public class UserReport {
        public string Summary { get; set; } = "";
        public string Description { get; set; } = "";
        public List<UserReportAttachment> Attachments { get; } = new();
    }

    public interface IUserReportingService {
        void Configure(UserReportingClientConfiguration configuration, IUserReportingPlatform platform);
        void CreateNewUserReport(Action callback = null);
        void ClearOngoingReport();
        void TakeScreenshot(int maximumWidth, int maximumHeight, object source = null);
        void AddAttachmentToReport(string title, string fileName, byte[] data, string mediaType);
        void SetReportSummary(string summary);
        void SetReportDescription(string description);
        void SendUserReport(Action<float> progressUpdate, Action<bool> result);
    }

    /// <summary>Keeps the ongoing report; sending writes summary.txt, description.txt and the attachments to ReportsFolder/&lt;timestamp&gt;/.</summary>
    public class UserReportingService : IUserReportingService {
        public static IUserReportingService Instance { get; } = new UserReportingService();

        /// <summary>Where sent reports go (default: persistentDataPath/BugReports).</summary>
        public static string ReportsFolder { get; set; }

        /// <summary>The folder the last report was written to.</summary>
        public static string LastReportFolder { get; private set; }

        private UserReport Ongoing;
        public UserReportingClientConfiguration Configuration { get; private set; }

        public void Configure(UserReportingClientConfiguration configuration, IUserReportingPlatform platform) => Configuration = configuration;

        public void CreateNewUserReport(Action callback = null) {
            Ongoing ??= new UserReport();
            callback?.Invoke();
        }

        public void ClearOngoingReport() => Ongoing = null;

        /// <summary>
        /// Attaches an all-black image at most the screen's size instead of capturing what is on
        /// screen, as Unity does.
        /// </summary>
        public void TakeScreenshot(int maximumWidth, int maximumHeight, object source = null) {
            var shot = new Texture2D(Math.Min(maximumWidth, Screen.width), Math.Min(maximumHeight, Screen.height));
            shot.SetPixels(Enumerable.Repeat(Color.black, shot.width * shot.height).ToArray());
            AddAttachmentToReport("Screenshot", "screenshot.png", shot.EncodeToPNG(), "image/png");
        }

        public void AddAttachmentToReport(string title, string fileName, byte[] data, string mediaType) {
            CreateNewUserReport();
            Ongoing.Attachments.Add(new UserReportAttachment { Title = title, FileName = fileName, Data = data, MediaType = mediaType });
        }

        public void SetReportSummary(string summary) {
            CreateNewUserReport();
            Ongoing.Summary = summary ?? "";
        }

        public void SetReportDescription(string description) {
            CreateNewUserReport();
            Ongoing.Description = description ?? "";
        }

        /// <summary>
        /// Writes the report to a local folder and calls progressUpdate once, with 1, before
        /// returning, instead of uploading the report to Unity's service as the real client does.
        /// </summary>
        public void SendUserReport(Action<float> progressUpdate, Action<bool> result) {
            bool success;
            try {
                CreateNewUserReport();
                var root = ReportsFolder ?? Path.Combine(Application.persistentDataPath, "BugReports");
                var folder = Path.Combine(root, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff"));
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "summary.txt"), Ongoing.Summary);
                File.WriteAllText(Path.Combine(folder, "description.txt"), Ongoing.Description);
                foreach (var a in Ongoing.Attachments) File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(a.FileName)), a.Data);
                LastReportFolder = folder;
                success = true;
            } catch (IOException e) {
                Debug.LogException(e);
                success = false;
            }
            progressUpdate?.Invoke(1f);
            result?.Invoke(success);
        }
    }
}
