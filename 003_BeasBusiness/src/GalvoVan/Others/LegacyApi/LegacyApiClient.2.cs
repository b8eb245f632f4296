/*
 * Sends GET and POST requests to a legacy HTTP API through a process lease chosen by the current
 * tenant's company database, and records each completed call to analytics. Each request resolves
 * the tenant id, acquires a lease from the process manager, times the call with a stopwatch, then
 * passes method, path, status and duration to RecordCallAsync. A cancellation marks the lease
 * unhealthy and rethrows without recording analytics. Analytics failures are logged and swallowed,
 * so recording can never fail a request.
 */
using System.Diagnostics;
using System.Net.Http;
using BeasBusiness.Models.Analytics;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Others.LegacyApi;

public class LegacyApiClient : ILegacyApiClient
{
    private readonly LegacyApiProcessManager _processManager;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly TenantProvider _tenantProvider;
    private readonly IAnalyticsRepository _analyticsRepository;
    private readonly ILogger<LegacyApiClient> _logger;

    public LegacyApiClient(
        LegacyApiProcessManager processManager,
        IHttpContextAccessor httpContextAccessor,
        TenantProvider tenantProvider,
        IAnalyticsRepository analyticsRepository,
        ILogger<LegacyApiClient> logger)
    {
        _processManager = processManager;
        _httpContextAccessor = httpContextAccessor;
        _tenantProvider = tenantProvider;
        _analyticsRepository = analyticsRepository;
        _logger = logger;
    }

    public async Task<HttpResponseMessage> GetAsync(string endpoint, CancellationToken ct = default)
    {
        var companyDB = ResolveCompanyDB();
        // The lease is disposed asynchronously when the method exits, whether the request returns
        // or throws.
        await using var lease = await _processManager.AcquireInstanceAsync(companyDB, ct);
        
        var sw = Stopwatch.StartNew();
        try
        {
            var response = await lease.HttpClient.GetAsync(endpoint, ct);
            sw.Stop();
            // The stopwatch is stopped before recording, so the logged duration excludes analytics
            // time, although the caller still waits for the recording to finish.
            await RecordCallAsync("GET", endpoint, (int)response.StatusCode, (int)sw.ElapsedMilliseconds);
            return response;
        }
        catch (TaskCanceledException)
        {
            sw.Stop();
            // TaskCanceledException arises both from HttpClient timeouts and from the caller's
            // token, and both mark the instance unhealthy; other exceptions propagate without
            // marking or logging here.
            lease.MarkUnhealthy();
            _logger.LogWarning("Legacy API GET request timed out for {Endpoint} after {Duration}ms", endpoint, sw.ElapsedMilliseconds);
            throw;
        }
    }

    public async Task<HttpResponseMessage> PostAsync(string endpoint, HttpContent content, CancellationToken ct = default)
    {
        var companyDB = ResolveCompanyDB();
        await using var lease = await _processManager.AcquireInstanceAsync(companyDB, ct);
        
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
            _logger.LogWarning("Legacy API POST request timed out for {Endpoint} after {Duration}ms", endpoint, sw.ElapsedMilliseconds);
            throw;
        }
    }

    /// <summary>
    /// The tenant id serves as the company database key; a null or empty id throws
    /// UnauthorizedAccessException before any lease is acquired.
    /// </summary>
    private string ResolveCompanyDB()
    {
        var tenantId = _tenantProvider.GetTenantId();
        if (string.IsNullOrEmpty(tenantId))
            throw new UnauthorizedAccessException("No CompanyDB in the current session.");
        return tenantId;
    }

    private async Task RecordCallAsync(string method, string endpoint, int statusCode, int durationMs)
    {
        try
        {
            var httpContext = _httpContextAccessor.HttpContext;
            // With no HTTP context or no matching claim or header, each value falls back to an
            // empty string instead of null.
            var userCode = httpContext?.User.FindFirst("UserCode")?.Value ?? "";
            var ipAddress = httpContext?.Connection.RemoteIpAddress?.ToString() ?? "";
            var userAgent = httpContext?.Request.Headers.UserAgent.ToString() ?? "";

            // Parsing runs on the full endpoint, so the entity name comes from the untruncated
            // path.
            ParseEndpoint(endpoint, method, out var entityName, out var operation, out var entityKey);

            // Stored fields are capped after parsing; a 620-character endpoint keeps only its
            // first 500 characters.
            if (endpoint.Length > 500) endpoint = endpoint[..500];
            if (userAgent.Length > 500) userAgent = userAgent[..500];
            if (entityKey.Length > 200) entityKey = entityKey[..200];

            await _analyticsRepository.RecordApiCallAsync(new ApiCallDto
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
            });
        }
        catch (Exception ex)
        {
            // The exception is only logged, so a failing analytics store does not affect the HTTP
            // response already obtained.
            _logger.LogWarning(ex, "Failed to record Legacy API analytics for {Endpoint}", endpoint);
        }
    }

    /// <summary>
    /// Maps the verb to a CRUD name, passing unknown verbs through unchanged, and derives the
    /// entity name from the path with the query string removed; entityKey stays empty.
    /// </summary>
    private static void ParseEndpoint(string endpoint, string method, out string entityName, out string operation, out string entityKey)
    {
        entityKey = "";
        operation = method.ToUpperInvariant() switch
        {
            "GET" => "Read",
            "POST" => "Create",
            "PUT" or "PATCH" => "Update",
            "DELETE" => "Delete",
            _ => method
        };

        var path = endpoint.Split('?')[0];

        var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length >= 2)
        {
            // With three or more segments, the second and third are joined and everything from '('
            // on is cut from the third: "/api/v1/Orders(5)" gives "v1/Orders". With exactly two,
            // the second is kept whole: "/b1s/Items(7)" gives "Items(7)".
            entityName = segments.Length >= 3 ? $"{segments[1]}/{segments[2].Split('(')[0]}" : segments[1];
        }
        else
        {
            // Zero or one segment falls back to the whole path without its query string.
            entityName = path;
        }
    }
}
