/*
 * Client for a remote content-generation API that keeps a local cache of responses and tracks the
 * player's credit balance. Each public generate or enrich method builds a typed request containing
 * the current generation config and sends it through EnrichmentOperation. EnrichmentOperation can
 * answer from a SQLite cache keyed by endpoint URL and request JSON. Otherwise it posts to the
 * API, retrying on 500 and 503, stores each successful response in the cache, and turns every
 * failure into a status message plus an EnrichmentOperationException. The credit count is
 * refreshed by its own call and by every operation response, and listeners are notified through
 * OnAvailableCreditsUpdated. Estimated costs are refetched at most hourly, and images are
 * downloaded into a file cache with retries.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Utility;
using Telmetra.Utility;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Model.Enrichment.Status;

namespace Telmetra.Thronedream.Model.Enrichment
{
    class EnrichmentClient : IEnrichmentClient, IUserService
    {
        /// <summary>
        /// Age in minutes after which UpdateEstimatedCostsAsync fetches the cost list again instead
        /// of keeping the one it has.
        /// </summary>
        const int RefreshCostsEveryNMinutes = 60;
        readonly Logger Logger;
        readonly IConfiguration Configuration;
        readonly IJsonService JsonService;
        readonly IUserDataParameters UserDataParameters;
        readonly IClientAuthenticationService ClientAuthenticationService;
        readonly IStatusService StatusService;
        readonly IGenerationConfigurationStore GenerationConfigurationStore;
        readonly string API_GetAvailableCreditsURL;
        readonly string API_GetEstimatedCostsURL;
        readonly string API_GenerateInitialPositionURL;
        readonly string API_GenerateIntroURL;
        readonly string API_GenerateActOverviewURL;
        readonly string API_GenerateActDetailsURL;
        readonly string API_EnrichPlanningCardsURL;
        readonly string API_EnrichThreatCardURL;
        readonly string API_EnrichInitialPositionURL;
        readonly string API_EnrichEventURL;
        readonly string API_EnrichEventCardsURL;
        readonly string API_UpdateSummaryAndPlanURL;
        readonly string API_EnrichEndGameEventURL;

        /// <summary>
        /// -1 means the balance is unknown; UpdateAvailableCredits accepts any next value while it
        /// holds -1.
        /// </summary>
        int AvailableCredits = -1;
        /// <summary>
        /// Stays at its default until the first successful fetch; the empty-list check in
        /// UpdateEstimatedCostsAsync forces that first fetch regardless of this value.
        /// </summary>
        DateTime EstimatedCostsFetchedTime;

        public event Action<int> OnAvailableCreditsUpdated;
        public event Action EstimatedCostsUpdated;
        public IReadOnlyList<EstimatedCost> EstimatedCosts { get; private set; } = new List<EstimatedCost>();

        public EnrichmentClient(IConfiguration configuration, IJsonService jsonService, IUserDataParameters userDataParameters, IClientAuthenticationService clientAuthenticationService, IStatusService statusService, IGenerationConfigurationStore generationConfigurationStore)
        {
            Logger = Logger<EnrichmentClient>.Instance;
            Configuration = configuration;
            JsonService = jsonService;
            UserDataParameters = userDataParameters;
            ClientAuthenticationService = clientAuthenticationService;
            StatusService = statusService;
            GenerationConfigurationStore = generationConfigurationStore;

            // Each endpoint is the configured AppSettings:ApiBaseUrl followed directly by a path
            // segment, with no separator added, so the base value must end with a slash.
            API_GetAvailableCreditsURL = $"{Configuration["AppSettings:ApiBaseUrl"]}get-available-credits";
            API_GetEstimatedCostsURL = $"{configuration["AppSettings:ApiBaseUrl"]}get-estimated-costs";
            API_GenerateInitialPositionURL = $"{Configuration["AppSettings:ApiBaseUrl"]}generate-initial-position";
            API_GenerateIntroURL = $"{Configuration["AppSettings:ApiBaseUrl"]}generate-intro";
            API_GenerateActOverviewURL = $"{Configuration["AppSettings:ApiBaseUrl"]}generate-act-overview";
            API_GenerateActDetailsURL = $"{Configuration["AppSettings:ApiBaseUrl"]}generate-act-details";
            API_EnrichPlanningCardsURL = $"{Configuration["AppSettings:ApiBaseUrl"]}enrich-planning-cards";
            API_EnrichThreatCardURL = $"{Configuration["AppSettings:ApiBaseUrl"]}enrich-threat-card";
            API_EnrichInitialPositionURL = $"{Configuration["AppSettings:ApiBaseUrl"]}enrich-initial-position";
            API_EnrichEventURL = $"{Configuration["AppSettings:ApiBaseUrl"]}enrich-event";
            API_EnrichEventCardsURL = $"{Configuration["AppSettings:ApiBaseUrl"]}enrich-event-cards";
            API_UpdateSummaryAndPlanURL = $"{Configuration["AppSettings:ApiBaseUrl"]}update-summary-plan";
            API_EnrichEndGameEventURL = $"{Configuration["AppSettings:ApiBaseUrl"]}enrich-end-game-event";
        }

        /// <summary>
        /// Does nothing while signed out. With reset set, the balance is first forced to -1, which
        /// notifies listeners and guarantees the fetched value is accepted whatever the acceptance
        /// rules say. A non-OK reply is dropped silently, so after a reset the balance can stay at
        /// -1.
        /// </summary>
        public async Task UpdateAvailableCreditsAsync(bool reset)
        {
            if (!ClientAuthenticationService.IsSignedIn)
            {
                return;
            }

            if (reset)
            {
                UpdateAvailableCredits(-1);
            }

            // Posts with no body and reads the reply into the private User type, of which only
            // AvailableCredits is used.
            var apiCallResult = await ClientAuthenticationService.CallSecureAPIFunction<User>(API_GetAvailableCreditsURL, HttpMethod.Post, null);
            if (apiCallResult.StatusCode == System.Net.HttpStatusCode.OK)
            {
                UpdateAvailableCredits(apiCallResult.Value.AvailableCredits);
            }
        }

        /// <summary>
        /// Raises EstimatedCostsUpdated on every call, even when nothing was fetched or the fetch
        /// failed, so listeners re-read whatever list is current.
        /// </summary>
        public async Task UpdateEstimatedCostsAsync()
        {
            // Fetches when no costs are held yet or the last fetch is over 60 minutes old. For
            // example, with a fetch at 10:00, a call at 10:59 keeps the list and a call at 11:01
            // refetches. A failed fetch leaves both the list and the timestamp unchanged.
            if (EstimatedCosts.Count == 0 || DateTime.Now - EstimatedCostsFetchedTime > TimeSpan.FromMinutes(RefreshCostsEveryNMinutes))
            {
                var apiCallResult = await ClientAuthenticationService.CallSecureAPIFunction<List<EstimatedCost>>(API_GetEstimatedCostsURL, HttpMethod.Post, null);
                if (apiCallResult.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    EstimatedCostsFetchedTime = System.DateTime.Now;
                    EstimatedCosts = apiCallResult.Value;
                }
            }
            EstimatedCostsUpdated?.Invoke();
        }

        /// <summary>
        /// GenerationConfigurationStore.GenerationConfig is read each time a method is called, so
        /// each request carries whatever config is current at that moment.
        /// </summary>
        public async Task<InitialPosition> GetInitialPositionAsync(SessionTurn sessionTurn, string prompt, NarrativeLevel narrativeLevel, bool allowCachedResponse)
            => await EnrichmentOperation<GenerateInitialPositionOperationRequest, InitialPosition>
                (API_GenerateInitialPositionURL,
                sessionTurn,
                new GenerateInitialPositionOperationRequest(GenerationConfigurationStore.GenerationConfig, prompt, narrativeLevel),
                allowCachedResponse);

        public async Task<StoryIntro> GetStoryIntroAsync(SessionTurn sessionTurn, GameStateCore stateCore, string prompt, bool allowCachedResponse)
            => await EnrichmentOperation<GenerateIntroOperationRequest, StoryIntro>
                (API_GenerateIntroURL,
                sessionTurn,
                new GenerateIntroOperationRequest(GenerationConfigurationStore.GenerationConfig, prompt, stateCore),
                allowCachedResponse);

        public async Task<ActOverview> GenerateActOverviewAsync(SessionTurn sessionTurn, GameStateCore stateCore, bool allowCachedResponse)
            => await EnrichmentOperation<GenerateActOverviewOperationRequest, ActOverview>
                (API_GenerateActOverviewURL,
                sessionTurn,
                new GenerateActOverviewOperationRequest(GenerationConfigurationStore.GenerationConfig, stateCore),
                allowCachedResponse);

        public async Task<ActDetails> GenerateActDetailsAsync(SessionTurn sessionTurn, GameStateCore stateCore, bool allowCachedResponse)
            => await EnrichmentOperation<GenerateActDetailsOperationRequest, ActDetails>
                (API_GenerateActDetailsURL,
                sessionTurn,
                new GenerateActDetailsOperationRequest(GenerationConfigurationStore.GenerationConfig, stateCore),
                allowCachedResponse);

        public async Task<EnrichedPlanningCards> EnrichPlanningCardsAsync(SessionTurn sessionTurn, GameStateCore stateCore, ImmutableArray<CardCore> cardCores, bool allowCachedResponse)
            => await EnrichmentOperation<EnrichPlanningCardsOperationRequest, EnrichedPlanningCards>
                (API_EnrichPlanningCardsURL,
                sessionTurn,
                new EnrichPlanningCardsOperationRequest(GenerationConfigurationStore.GenerationConfig, stateCore, cardCores),
                allowCachedResponse);

        public async Task<EnrichedThreatCard> EnrichThreatCardAsync(SessionTurn sessionTurn, GameStateCore stateCore, CardCore cardCore, bool isPivotal, bool allowCachedResponse)
            => await EnrichmentOperation<EnrichThreatCardOperationRequest, EnrichedThreatCard>
                (API_EnrichThreatCardURL,
                sessionTurn,
                new EnrichThreatCardOperationRequest(GenerationConfigurationStore.GenerationConfig, stateCore, cardCore, isPivotal),
                allowCachedResponse);

        public async Task<EnrichedInitialPosition> EnrichInitialPositionAsync(SessionTurn sessionTurn, GameStateCore stateCore, CardCore cardCore, string firstActTransitionText, bool allowCachedResponse)
            => await EnrichmentOperation<EnrichInitialPositionOperationRequest, EnrichedInitialPosition>
                (API_EnrichInitialPositionURL,
                sessionTurn,
                new EnrichInitialPositionOperationRequest(GenerationConfigurationStore.GenerationConfig, stateCore, cardCore, firstActTransitionText),
                allowCachedResponse);

        public Task<EnrichedEventDetails> EnrichEventAsync(SessionTurn sessionTurn, GameStateCore stateCore, EventCore eventCore, bool allowCachedResponse)
            => EnrichmentOperation<EnrichEventOperationRequest, EnrichedEventDetails>
                (API_EnrichEventURL,
                sessionTurn,
                new EnrichEventOperationRequest(GenerationConfigurationStore.GenerationConfig, stateCore, eventCore),
                allowCachedResponse);

        /// <summary>
        /// Sends the same request type as EnrichEventAsync to a different URL, and because the URL
        /// is part of the cache key their cached responses never mix.
        /// </summary>
        public Task<EnrichedEventCards> EnrichEventCardsAsync(SessionTurn sessionTurn, GameStateCore stateCore, EventCore eventCore, bool allowCachedResponse)
            => EnrichmentOperation<EnrichEventOperationRequest, EnrichedEventCards>
                (API_EnrichEventCardsURL,
                sessionTurn,
                new EnrichEventOperationRequest(GenerationConfigurationStore.GenerationConfig, stateCore, eventCore),
                allowCachedResponse);

        public Task<SummaryAndPlan> UpdateSummaryAndPlanAsync(SessionTurn sessionTurn, GameStateCore stateCore, bool allowCachedResponse)
            => EnrichmentOperation<UpdateSummaryAndPlanOperationRequest, SummaryAndPlan>
                (API_UpdateSummaryAndPlanURL,
                sessionTurn,
                new UpdateSummaryAndPlanOperationRequest(GenerationConfigurationStore.GenerationConfig, stateCore),
                allowCachedResponse);

        public Task<EnrichedEndGameEventDetails> EnrichEndGameEventAsync(SessionTurn sessionTurn, GameStateCore stateCore, bool allowCachedResponse)
            => EnrichmentOperation<EnrichEndGameEventOperationRequest, EnrichedEndGameEventDetails>
                (API_EnrichEndGameEventURL,
                sessionTurn,
                new EnrichEndGameEventOperationRequest(GenerationConfigurationStore.GenerationConfig, stateCore),
                allowCachedResponse);

        /// <summary>
        /// Returns the bare file name, not the full path. The cache key is only the last segment of
        /// the URL, so two URLs ending in the same file name share one cached file. There are up to
        /// 3 attempts, with waits of 1000 ms and then 2000 ms between them. After the last failure
        /// the method posts a status message and throws, wrapping the last exception.
        /// </summary>
        public async Task<string> DownloadImageAsync(string url)
        {
            var filename = Path.GetFileName(url);
            var filePath = Path.Combine(UserDataParameters.ImageCacheFolder, filename);
            // Makes sure the cache folder exists before the existence check and the write; the
            // call has no effect when the folder is already there.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            if (File.Exists(filePath))
            {
                return filename;
            }

            const int maxRetries = 3;
            int numAttempts = 0;

            Exception lastException = null;

            while (numAttempts < maxRetries)
            {
                numAttempts++;
                try
                {
                    using var client = new HttpClient();
                    var response = await client.GetAsync(url);
                    // A non-success status throws here and is handled by the catch below like any
                    // other failed attempt.
                    response.EnsureSuccessStatusCode();

                    using var fileStream = File.Create(filePath);
                    await response.Content.CopyToAsync(fileStream);
                    fileStream.Close();

                    return filename;
                }
                catch (Exception ex)
                {
                    lastException = ex;

                    if (numAttempts >= maxRetries)
                    {
                        break;
                    }

                    // Trace: attempt 1 fails, wait 1 << 0 = 1000 ms; attempt 2 fails, wait 2000
                    // ms; attempt 3 fails and breaks out before any delay, so the 10000 ms cap is
                    // never reached with 3 attempts.
                    int delay = 1000 * (1 << (numAttempts - 1));
                    int maxDelay = 10000;

                    if (maxDelay > 0 && delay > maxDelay)
                    {
                        delay = maxDelay;
                    }

                    await Task.Delay(delay);
                }
            }

            var message = "The server is currently unavailable. Please try again later. (Cannot download image)";
            StatusService.AddMessage(message);
            throw new EnrichmentOperationException(message, lastException);
        }

        /// <summary>
        /// A value is accepted only if the current balance is unknown, the new value is -1 (a
        /// reset), the balance went down, or it rose by more than 1000. Example with 500 held: 450
        /// is accepted, 800 (+300) is ignored, 1500 (+1000, not above 1000) is ignored, 1600 is
        /// accepted. Listeners hear only about accepted values.
        /// </summary>
        void UpdateAvailableCredits(int availableCredits)
        {
            if (AvailableCredits == -1 || availableCredits == -1 || AvailableCredits > availableCredits || (availableCredits - AvailableCredits) > 1000)
            {
                AvailableCredits = availableCredits;
                OnAvailableCreditsUpdated?.Invoke(availableCredits);
            }
        }

        /// <summary>
        /// The request is serialized once. That JSON text is both the cache lookup key and the
        /// value stored with the response, so the cache matches on exact string equality of
        /// serialized requests. sessionTurn travels only in the API call and is not part of the
        /// key. Exceptions raised during the cache read phase happen before the try block and reach
        /// the caller unwrapped.
        /// </summary>
        async Task<Response> EnrichmentOperation<Request, Response>(string operationURL, SessionTurn sessionTurn, Request request, bool allowCachedResponse)
        {
            string requestJson = JsonService.Serialize(request);

            using (var connection = new SqliteConnection($"Data Source={UserDataParameters.APICacheDBFilePath}"))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    // Creates the cache table on first use, so a new or empty database file works
                    // without setup.
                    command.CommandText = "CREATE TABLE IF NOT EXISTS operations (id INTEGER PRIMARY KEY AUTOINCREMENT, operationURL TEXT NOT NULL, Request TEXT NOT NULL, Response TEXT NOT NULL)";
                    command.ExecuteNonQuery();
                }

                // On a hit, the newest matching row (highest id) is deserialized and returned with
                // no API call and no credit update; the using blocks dispose the connection on
                // that early return.
                if (allowCachedResponse)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT Response FROM operations WHERE operationURL = @operationURL AND Request = @Request ORDER BY ID DESC";
                        command.Parameters.AddWithValue("@operationURL", operationURL);
                        command.Parameters.AddWithValue("@Request", requestJson);
                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                                return JsonService.Deserialize<Response>(reader.GetString(0));
                        }
                    }
                }

                connection.Close();
            }

            // The API receives the turn and the request together; only the inner request was used
            // for the cache key above.
            var operationRequest = new OperationRequest<Request>(sessionTurn, request);

            int numAttempts = 0;
            const int maxRetries = 3; // Maximum number of retries

            // Leaves only by return or throw; continue is reached only from the 500/503 retry
            // path.
            while (true)
            {
                numAttempts++;

                try
                {
                    // Make API call
                    var apiCallResult = await ClientAuthenticationService.CallSecureAPIFunction<OperationResponse<Response>>(
                        operationURL,
                        HttpMethod.Post,
                        operationRequest
                    );

                    // Credits are updated from any reply whose body was parsed, error statuses
                    // included, for example a 402 that still reports a balance.
                    if (apiCallResult.Value != null)
                    {
                        UpdateAvailableCredits(apiCallResult.Value.AvailableCredits);
                    }

                    // Responses are stored even when allowCachedResponse was false. Repeated calls
                    // therefore add duplicate rows, and later cached reads pick the newest.
                    if (apiCallResult.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // Write to cache before returning
                        using (var cacheConnection = new SqliteConnection($"Data Source={UserDataParameters.APICacheDBFilePath}"))
                        {
                            cacheConnection.Open();
                            using (var cacheCommand = cacheConnection.CreateCommand())
                            {
                                cacheCommand.CommandText = "INSERT INTO operations (operationURL, Request, Response) VALUES (@operationURL, @Request, @Response)";
                                cacheCommand.Parameters.AddWithValue("@operationURL", operationURL);
                                cacheCommand.Parameters.AddWithValue("@Request", requestJson);
                                // Stores the inner payload rather than the wrapper, matching the
                                // type that the cached read deserializes into Response.
                                cacheCommand.Parameters.AddWithValue("@Response", JsonService.Serialize(apiCallResult.Value.Value));
                                cacheCommand.ExecuteNonQuery();
                                cacheConnection.Close();
                            }
                        }

                        return apiCallResult.Value.Value;
                    }

                    // Retry only on 503 or 500
                    if (apiCallResult.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable ||
                        apiCallResult.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                    {
                        // At most 3 calls: fail on attempt 1, wait 1000 ms; fail on attempt 2,
                        // wait 2000 ms; fail on attempt 3, give up and throw.
                        if (numAttempts < maxRetries)
                        {
                            int delay = 1000 * (1 << (numAttempts - 1)); // Exponential backoff
                            int maxDelay = 10000; // optional cap

                            if (maxDelay > 0 && delay > maxDelay)
                                delay = maxDelay;

                            await Task.Delay(delay);
                            continue;
                        }

                        var message = $"The server is currently unavailable. Please try again later. ({apiCallResult.StatusCode})";
                        StatusService.AddMessage(message);
                        // The outer exception gets a null message; the text the user sees is
                        // carried by the inner HttpRequestException.
                        throw new EnrichmentOperationException(null, new HttpRequestException(message));
                    }

                    // Custom handling for other codes
                    string userMessage;

                    // 403 and 402 get specific user messages. These, and every other non-OK code
                    // apart from 500 and 503, fail immediately with no retry.
                    if (apiCallResult.StatusCode == System.Net.HttpStatusCode.Forbidden)
                    {
                        userMessage = "Cannot generate further content for this game, as it breaks the content policy of a third party AI provider. Please try a game with a different setting.";
                    }
                    else if (apiCallResult.StatusCode == System.Net.HttpStatusCode.PaymentRequired)
                    {
                        userMessage = "Out of credits";
                    }
                    else
                    {
                        userMessage = $"The server is currently unavailable. Please try again later. ({apiCallResult.StatusCode})";
                    }

                    StatusService.AddMessage(userMessage);
                    throw new EnrichmentOperationException(null, new HttpRequestException(userMessage));
                }
                catch (EnrichmentOperationException)
                {
                    // Rethrows the exceptions built above unchanged, so the general catch below
                    // does not wrap them a second time.
                    throw; // preserve actual type
                }
                catch (Exception ex)
                {
                    // Any other failure inside the loop, such as a network error, a
                    // deserialization error or a failed cache write, is logged, reported to the
                    // user and wrapped, with no retry.
                    Logger.Error("Unhandled exception during enrichment operation", ex);
                    StatusService.AddMessage($"The server is currently unavailable. Please try again later. ({ex.Message})");
                    throw new EnrichmentOperationException(null, ex);
                }
            }
        }

        /// <summary>
        /// Private reply shape for get-available-credits, holding only the balance.
        /// </summary>
        private class User
        {
            public readonly int AvailableCredits;

            public User(int availableCredits)
            {
                AvailableCredits = availableCredits;
            }
        }
    }
}
