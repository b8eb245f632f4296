/*
 * Sends GET and POST requests to a legacy HTTP service for the current tenant and logs each
 * completed call to analytics. Each request resolves the tenant's CompanyDB and leases a process
 * instance for it from LegacyApiProcessManager. It then sends through that lease's HttpClient and
 * times the call. A response with any status code is recorded through RecordCallAsync, whose
 * failures never reach the caller. A cancellation or timeout marks the lease unhealthy and
 * rethrows.
 */
using System.Diagnostics;
using System.Net.Http;
using Microsoft.AspNetCore.Http;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Models.Analytics;

namespace BeasBusiness.Others.LegacyApi
{
    public class LegacyApiClient : ILegacyApiClient
    {
        private readonly LegacyApiProcessManager processManager;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly TenantProvider tenantProvider;
        private readonly IAnalyticsRepository analyticsRepository;
        private readonly ILogger<LegacyApiClient> logger;

        public LegacyApiClient(
            LegacyApiProcessManager processManager,
            IHttpContextAccessor httpContextAccessor,
            TenantProvider tenantProvider,
            IAnalyticsRepository analyticsRepository,
            ILogger<LegacyApiClient> logger)
        {
            this.processManager = processManager;
            this.httpContextAccessor = httpContextAccessor;
            this.tenantProvider = tenantProvider;
            this.analyticsRepository = analyticsRepository;
            this.logger = logger;
        }

        public async Task<HttpResponseMessage> GetAsync(string endpoint, CancellationToken ct = default)
        {
            // This runs before a lease is acquired, so a session without a tenant throws
            // UnauthorizedAccessException without touching the process manager.
            string companyDB = ResolveCompanyDB();

            // Acquire a process instance for this tenant
            await using var lease = await processManager.AcquireInstanceAsync(companyDB, ct);

            // The lease is disposed when the method exits, on return or throw, so the caller gets
            // the response after disposal. The stopwatch times only the HTTP call, not the wait
            // for a lease.
            var sw = Stopwatch.StartNew();
            try
            {
                var response = await lease.HttpClient.GetAsync(endpoint, ct);
                // The stopwatch is stopped before recording, so the analytics write does not count
                // toward the stored duration. 4xx and 5xx responses are recorded too.
                sw.Stop();
                await RecordCallAsync("GET", endpoint, (int)response.StatusCode, (int)sw.ElapsedMilliseconds);
                return response;
            }
            catch (TaskCanceledException)
            {
                // HttpClient timeouts and cancellations through ct both surface as
                // TaskCanceledException, so both mark the instance unhealthy and write no
                // analytics row. Other exceptions pass up without either step.
                sw.Stop();
                lease.MarkUnhealthy();
                logger.LogWarning(
                    "Legacy API GET request timed out for {Endpoint} after {Duration}ms",
                    endpoint, sw.ElapsedMilliseconds);
                throw;
            }
        }

        /// <summary>
        /// Mirrors GetAsync step for step; only the HTTP verb and the label recorded to analytics
        /// differ.
        /// </summary>
        public async Task<HttpResponseMessage> PostAsync(string endpoint, HttpContent content, CancellationToken ct = default)
        {
            string companyDB = ResolveCompanyDB();

            // Acquire a process instance for this tenant
            await using var lease = await processManager.AcquireInstanceAsync(companyDB, ct);

            var sw = Stopwatch.StartNew();
            try
            {
                var response = await lease.HttpClient.PostAsync(endpoint, content, ct);
                sw.Stop();
                await RecordCallAsync("POST", endpoint, (int)response.StatusCode, (int)sw.ElapsedMilliseconds);
                return response;
            }
            catch (TaskCanceledException)
            {
                sw.Stop();
                lease.MarkUnhealthy();
                logger.LogWarning(
                    "Legacy API POST request timed out for {Endpoint} after {Duration}ms",
                    endpoint, sw.ElapsedMilliseconds);
                throw;
            }
        }

        private string ResolveCompanyDB()
        {
            var companyDB = tenantProvider.GetTenantId();
            if (!string.IsNullOrEmpty(companyDB))
                return companyDB;

            throw new UnauthorizedAccessException("No CompanyDB in the current session.");
        }

        private async Task RecordCallAsync(string method, string endpoint, int statusCode, int durationMs)
        {
            // A failure anywhere in here, including in the repository, is only logged as a
            // warning, so analytics cannot fail a legacy call that otherwise succeeded.
            try
            {
                // Outside a request, or without a UserCode claim, the user, IP and agent fields
                // become empty strings.
                var httpContext = httpContextAccessor.HttpContext;
                string userCode = httpContext?.User.FindFirst("UserCode")?.Value ?? "";
                string ipAddress = httpContext?.Connection.RemoteIpAddress?.ToString() ?? "";
                string userAgent = httpContext?.Request.Headers.UserAgent.ToString() ?? "";

                // This is parsed from the full endpoint before the endpoint is clipped below.
                ParseEndpoint(endpoint, method, out var entityName, out var operation, out var entityKey);

                // Truncate long values
                if (endpoint.Length > 500) endpoint = endpoint.Substring(0, 500);
                // The endpoint and user agent are cut to 500 characters and the entity key to 200
                // before they are stored.
                if (userAgent.Length > 500) userAgent = userAgent.Substring(0, 500);
                if (entityKey.Length > 200) entityKey = entityKey.Substring(0, 200);

                var apiCall = new ApiCallDto
                {
                    UserCode = userCode,
                    Method = method,
                    Path = endpoint,
                    StatusCode = statusCode,
                    Duration = durationMs,
                    EntityName = entityName,
                    Operation = operation,
                    EntityKey = entityKey,
                    Source = "BeasLegacyAPI",
                    IpAddress = ipAddress,
                    UserAgent = userAgent
                };

                await analyticsRepository.RecordApiCallAsync(apiCall);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Failed to record Legacy API analytics for {Endpoint}", endpoint);
            }
        }

        private static void ParseEndpoint(string endpoint, string method, out string entityName, out string operation, out string entityKey)
        {
            entityKey = "";
            // Verbs outside this list pass through unchanged as the operation name.
            operation = method.ToUpperInvariant() switch
            {
                "GET" => "Read",
                "POST" => "Create",
                "PUT" or "PATCH" => "Update",
                "DELETE" => "Delete",
                _ => method
            };

            var path = endpoint.Split('?')[0];
            // The query string is dropped and empty segments are removed, so leading, trailing or
            // doubled slashes do not shift the segment indexes.
            var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);

            if (segments.Length >= 2)
            {
                // The first segment is skipped. With three or more segments, the second and third
                // are joined and the third loses any parenthesised key: "/svc/Orders/Lines(7)?x=1"
                // gives Orders/Lines. With exactly two, the second is used as it stands, key
                // included.
                entityName = segments.Length >= 3
                    ? $"{segments[1]}/{segments[2].Split('(')[0]}"
                    : segments[1];
            }
            else
            {
                // With fewer than two segments, the whole path without its query is the entity
                // name, so "/status" stays "/status".
                entityName = path;
            }
        }
    }
}
