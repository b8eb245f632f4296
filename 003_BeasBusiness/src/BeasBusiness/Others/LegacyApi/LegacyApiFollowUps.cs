using System.Net;
using BeasBusiness.Others.Tenant;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace BeasBusiness.Others.LegacyApi
{
    /// <summary>
    /// Runs the beas.exe calls that follow a confirmed save detached from the HTTP request,
    /// one after another, within a shared time budget.
    /// </summary>
    public sealed class BackgroundLegacyApiFollowUps : ILegacyApiFollowUps
    {
        private readonly IServiceScopeFactory scopeFactory;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly ILogger<BackgroundLegacyApiFollowUps> logger;

        public BackgroundLegacyApiFollowUps(
            IServiceScopeFactory scopeFactory,
            IHttpContextAccessor httpContextAccessor,
            ILogger<BackgroundLegacyApiFollowUps> logger)
        {
            this.scopeFactory = scopeFactory;
            this.httpContextAccessor = httpContextAccessor;
            this.logger = logger;
        }

        /// <summary>
        /// The save has already been committed when this is called. The returned Task completes at
        /// once and never reports the outcome of the follow-ups.
        /// </summary>
        public Task RunAsync(IReadOnlyList<string> endpoints, TimeSpan budget, string what)
        {
            // Read the company up front: the request's claims go away with the request.
            if (httpContextAccessor.HttpContext?.User.FindFirst("CompanyDB")?.Value is not { Length: > 0 } companyDB)
            {
                // Not an exception: the save already succeeded, and losing a follow-up is a degraded
                // outcome the operator can see in the log, not a failed request.
                logger.LogWarning("{What} was not started: the current request carries no company. The save stands; this step did not run.", what);
                // The budget and endpoints are discarded; nothing is queued for later.
                return Task.CompletedTask;
            }

            // Suppress the flow so the background task does not inherit the request's execution
            // context; the tenant comes from the override set with the captured company instead.
            using (ExecutionContext.SuppressFlow())
            {
                // Fire and forget. RunDetachedAsync catches everything, so the discarded Task
                // cannot fault unobserved.
                _ = Task.Run(() => RunDetachedAsync(endpoints, budget, what, companyDB));
            }
            return Task.CompletedTask;
        }

        private async Task RunDetachedAsync(IReadOnlyList<string> endpoints, TimeSpan budget, string what, string companyDB)
        {
            try
            {
                // One budget for the whole sequence.
                using var budgetCts = new CancellationTokenSource(budget);

                // The sequence needs its own scope-resolved services, since they have to outlive
                // the posting request.
                await using var scope = scopeFactory.CreateAsyncScope();

                // No HttpContext here: the tenant comes from the override the company was captured into.
                scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(companyDB);

                // A cancelled budget surfaces as an exception and ends up in the catch below, as a
                // warning.
                await LegacyApiFollowUpSequence.RunAsync(
                    scope.ServiceProvider.GetRequiredService<ILegacyApiClient>(), endpoints, what, logger, budgetCts.Token);
            }
            catch (Exception ex)
            {
                // Nothing above this point awaits us, so an unobserved exception here would simply kill
                // the Task and say nothing. Log it and let the document stand.
                logger.LogWarning(ex, "{What} could not be run. The save stands; this step did not run.", what);
            }
        }
    }

    /// <summary>
    /// Runs the follow-ups on the caller's own client, inline.
    /// </summary>
    public sealed class InlineLegacyApiFollowUps : ILegacyApiFollowUps
    {
        private readonly ILegacyApiClient client;
        private readonly ILogger logger;

        /// <summary>
        /// Without a logger, failures of the follow-ups are silent.
        /// </summary>
        public InlineLegacyApiFollowUps(ILegacyApiClient client, ILogger? logger = null)
        {
            this.client = client;
            this.logger = logger ?? NullLogger.Instance;
        }

        public async Task RunAsync(IReadOnlyList<string> endpoints, TimeSpan budget, string what)
        {
            // The budget starts when RunAsync is called and covers every endpoint and every 404
            // retry wait.
            using var budgetCts = new CancellationTokenSource(budget);
            await LegacyApiFollowUpSequence.RunAsync(client, endpoints, what, logger, budgetCts.Token);
        }
    }

    internal static partial class LegacyApiFollowUpSequence
    {
        /// <summary>
        /// How long a 404 waits before being asked again. beas.exe can answer 404 while it is still
        /// registering its functions.
        /// </summary>
        private static readonly TimeSpan NotFoundRetryDelay = TimeSpan.FromSeconds(3);

        /// <summary>
        /// A follow-up that still answers 404 after this many tries is left alone.
        /// </summary>
        private const int NotFoundRetries = 4;

        /// <summary>
        /// Runs the endpoints in order. It stops at the first endpoint that throws, but goes on
        /// after one that merely answers with an error.
        /// </summary>
        internal static async Task RunAsync(
            ILegacyApiClient client,
            IReadOnlyList<string> endpoints,
            string what,
            ILogger logger,
            CancellationToken ct,
            TimeSpan? notFoundRetryDelay = null)
        {
            foreach (var endpoint in endpoints)
            {
                // The delay parameter is there to shorten the wait; callers that leave it null get
                // the 3 s default.
                if (!await TryAsync(client, endpoint, what, logger, ct, notFoundRetryDelay ?? NotFoundRetryDelay))
                {
                    // The step could not be called; the rest of the chain does not run.
                    return;
                }
            }
        }

        /// <returns><c>false</c> when the step could not be called and the chain should stop.</returns>
        private static async Task<bool> TryAsync(ILegacyApiClient client, string endpoint, string what, ILogger logger, CancellationToken ct, TimeSpan notFoundRetryDelay)
        {
            try
            {
                var response = await client.GetAsync(endpoint, ct);

                // Up to 4 retries after the first call, so 5 calls in all. With the 3 s default
                // that is at least 12 s of waiting before a persistent 404 is logged.
                for (var retry = 1; retry <= NotFoundRetries && response.StatusCode == HttpStatusCode.NotFound; retry++)
                {
                    logger.LogInformation(
                        "{What} {Endpoint} answered 404; asking again in {Delay}s in case beas.exe is still registering its functions ({Retry}/{Retries}).",
                        what, endpoint, notFoundRetryDelay.TotalSeconds, retry, NotFoundRetries);

                    // Each superseded response is disposed before the next call replaces it.
                    response.Dispose();
                    await Task.Delay(notFoundRetryDelay, ct);
                    response = await client.GetAsync(endpoint, ct);
                }

                // The last response is never disposed here.
                var body = await response.Content.ReadAsStringAsync(ct);
                // An HTTP error or a reported failure is only logged and still returns true, so
                // later steps in the chain run.
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning("{What} {Endpoint} answered {Status}. The save stands; this step did not run. Body={Body}",
                        what, endpoint, (int)response.StatusCode, body);
                }
                else if (LegacyFunctionResponse.IsFailure(body))
                {
                    logger.LogWarning("{What} {Endpoint} reported failure. The save stands; this step did not run.",
                        what, endpoint);
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "{What} {Endpoint} could not be called. The save stands; this step did not run.", what, endpoint);
                // Exceptions, including a cancelled budget during a retry delay, stop the whole
                // chain.
                return false;
            }
        }
    }
}
