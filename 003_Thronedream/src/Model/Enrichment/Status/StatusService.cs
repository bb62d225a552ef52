/*
 * Polls a configured status URL in the background about once a minute. It keeps the latest server
 * availability, client-version compatibility, news and unseen messages, and raises StatusAlert
 * when any of these change or a message is added. Initialize starts the loop once, and the loop's
 * token is cancelled when the Unity application quits. Each request is retried with growing delays
 * before a failure is logged and the next poll waits. Messages taken out by MarkMessageAsRead move
 * to a read list so that later polls do not add them again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Telmetra.Thronedream.Utility;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Enrichment.Status
{
    interface IStatusService
    {
        event Action StatusAlert;
        IReadOnlyList<string> Messages { get; }
        bool IsServerAvailable { get; }
        bool IsClientUpdated { get; }
        string News { get; }
        void Initialize();
        void MarkMessageAsRead(int messageIdx);
        void AddMessage(string message);
    }

    class StatusService : IStatusService
    {
        private static readonly Logger Logger = Logger<StatusService>.Instance;
        private const int StatusCheckIntervalMilliseconds = 60 * 1000;
        private const int MaxRetries = 3;
        private const int BaseRetryDelayMilliseconds = 1000;
        private readonly HttpClient HttpClient = new HttpClient();
        private readonly CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();
        private readonly List<string> _Messages = new List<string>();
        private readonly List<string> ReadMessages = new List<string>();
        private readonly Version Version;
        private readonly IJsonService JsonService;
        private readonly string StatusUrl;
        /// <summary>
        /// Both flags start true, so nothing is reported as unavailable or outdated before the
        /// first successful poll.
        /// </summary>
        public bool IsServerAvailable { get; private set; } = true;
        public bool IsClientUpdated { get; private set; } = true;
        private bool IsInitialized;

        public IReadOnlyList<string> Messages => _Messages;
        public string News { get; private set; }
        public event Action StatusAlert;

        public StatusService(Version version, IJsonService jsonService, IConfiguration configuration)
        {
            Version = version;
            JsonService = jsonService;
            // A missing status URL fails construction instead of the first poll.
            StatusUrl = configuration.GetValue<string>("AppSettings:StatusUrl") ?? throw new InvalidOperationException("Status URL is not configured");
            UnityEngine.Application.quitting += () => CancellationTokenSource.Cancel();
        }

        public void Initialize()
        {
            // Repeated calls do nothing. The polling task is started without being awaited.
            if (!IsInitialized)
            {
                IsInitialized = true;
                _ = CheckStatusPeriodicallyAsync(CancellationTokenSource.Token);
            }
        }

        public void MarkMessageAsRead(int messageIdx)
        {
            // Indices out of range are ignored.
            if (messageIdx < 0 || messageIdx >= _Messages.Count)
                return;
            // The text is remembered as read so that a later poll that still lists it does not add
            // it back.
            ReadMessages.Add(_Messages[messageIdx]);
            _Messages.RemoveAt(messageIdx);
        }

        public void AddMessage(string message)
        {
            Logger.Info("Adding status message: " + message);
            _Messages.Add(message);
            StatusAlert?.Invoke();
        }

        private async Task CheckStatusPeriodicallyAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // Check status
                try
                {
                    await CheckStatusAsync(token);
                }
                catch (Exception e) when (!token.IsCancellationRequested)
                {
                    Logger.Info("Status check failed: " + e.Message);
                }

                // Wait before making another request
                await Task.Delay(StatusCheckIntervalMilliseconds, token);
            }
        }

        private async Task CheckStatusAsync(CancellationToken token)
        {
            var json = await GetBlobContentWithRetry(token);
            var status = JsonService.Deserialize<Status>(json, TypeNameHandling.None);
            var oldIsServerAvailable = IsServerAvailable;
            var oldIsClientUpdated = IsClientUpdated;

            // Uses non-short-circuiting | so that every assignment runs even after an earlier
            // operand is true. Each operand stores the new value while comparing it with the old
            // one. Messages count as new only if they are neither read nor already listed.
            var bUnfinishedBusiness = oldIsServerAvailable != (IsServerAvailable = status.IsServerAvailable)
                | oldIsClientUpdated != (IsClientUpdated = Version.IsGreaterOrEqual(status.MinimumClientVersion, false))
                | (!status.Messages.IsEmpty && status.Messages.Except(ReadMessages).Except(_Messages).Any())
                | News != (News = status.News);
            // Only unseen messages are appended, so repeated polls that list the same messages add
            // nothing.
            if (!status.Messages.IsEmpty)
                _Messages.AddRange(status.Messages.Except(ReadMessages).Except(_Messages));

            if (bUnfinishedBusiness)
                StatusAlert?.Invoke();
        }

        private async Task<string> GetBlobContentWithRetry(CancellationToken token)
        {
            int attempts = 0;
            while (true)
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, StatusUrl);
                    // The cache headers ask any cache on the way for a fresh copy, so a changed
                    // status file is seen on the next poll.
                    request.Headers.CacheControl = new CacheControlHeaderValue
                    {
                        NoCache = true,
                        NoStore = true,
                        MustRevalidate = true,
                        MaxAge = TimeSpan.FromSeconds(0)  // This makes it immediately stale
                    };
                    var response = await HttpClient.SendAsync(request, token);
                    // The body is returned whatever the HTTP status code.
                    return await response.Content.ReadAsStringAsync();
                }
                catch
                {
                    attempts++;
                    // After the first and second failures it waits 2 s and then 4 s (1000 ms times
                    // 2 to the power of attempts); the third failure is rethrown to the caller.
                    if (attempts == MaxRetries)
                        throw;
                    await Task.Delay(BaseRetryDelayMilliseconds * (int)Math.Pow(2, attempts), token);
                }
            }
        }

        /// <summary>
        /// Mirrors the JSON document served at the status URL, deserialized without type-name
        /// handling.
        /// </summary>
        internal class Status
        {
            public readonly Version MinimumClientVersion;
            public readonly bool IsServerAvailable;
            public readonly ImmutableArray<string> Messages;
            public readonly string News;

            public Status(Version minimumClientVersion, bool isServerAvailable, ImmutableArray<string> messages, string news)
            {
                MinimumClientVersion = minimumClientVersion;
                IsServerAvailable = isServerAvailable;
                Messages = messages;
                News = news;
            }
        }
    }
}
