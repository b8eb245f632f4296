/*
 * Times each tracked /api request, queues a record of it under the caller's tenant database, and
 * writes an error log entry for failed responses that carry an exception. The stopwatch wraps the
 * rest of the pipeline, so the status code and duration recorded are the final ones. The exception
 * is read from HttpContext.Items, where ExceptionHandlingMiddleware stores it, so this middleware
 * has to sit outside that one to see it. A failure while building or recording the entry is logged
 * as a warning and swallowed; exceptions thrown by next are not caught here.
 */
using System.Diagnostics;
using ValdaVex.Infrastructure.Authentication;
using BeasBusiness.Models.Analytics;
using BeasBusiness.Models.ErrorLog;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using ValdaVex.Workers;

namespace ValdaVex.Infrastructure.Middlewares;

internal class AnalyticsMiddleware
{
    private readonly RequestDelegate next;
    private const int MaxPathLength = 500;
    private const int MaxUserAgentLength = 500;
    private const int MaxEntityKeyLength = 200;

    public AnalyticsMiddleware(RequestDelegate next)
    {
        this.next = next;
    }

    public async Task InvokeAsync(HttpContext context, IServiceScopeFactory scopeFactory, ApiCallQueue apiCallQueue, IOptions<AnalyticsSettings> settings)
    {
        if (!ShouldTrack(context, settings.Value))
        {
            await next(context);
            return;
        }

        var stopwatch = Stopwatch.StartNew();
        await next(context);
        stopwatch.Stop();

        // Requests without a CompanyDB claim, such as anonymous ones, are timed but not recorded.
        var companyDb = context.User.FindFirst("CompanyDB")?.Value;
        if (string.IsNullOrEmpty(companyDb))
            return;

        try
        {
            var apiCall = BuildApiCall(context, (int)stopwatch.ElapsedMilliseconds);
            // The result of TryEnqueue is not checked.
            apiCallQueue.TryEnqueue(companyDb, apiCall);

            if (apiCall.StatusCode >= 400)
            {
                // An error log entry is written only for a 4xx or 5xx status with a stored
                // exception. An error status set without an exception is counted in analytics
                // only.
                var exception = FailureOf(context);
                if (exception != null)
                {
                    // The repository comes from a scope created just for this write and disposed
                    // right after it, not from RequestServices.
                    await using var scope = scopeFactory.CreateAsyncScope();

                    await RecordErrorAsync(context, scope.ServiceProvider, apiCall, exception);
                }
            }
        }
        catch (Exception ex)
        {
            var logger = context.RequestServices.GetService<ILogger<AnalyticsMiddleware>>();
            logger?.LogWarning(ex, "Failed to record analytics for {Path}", context.Request.Path.Value);
        }
    }

    private static bool ShouldTrack(HttpContext context, AnalyticsSettings settings)
    {
        if (!settings.Enabled || !settings.TrackApiCalls)
            return false;

        if (context.Request.Method == HttpMethods.Options)
            return false;

        var path = context.Request.Path.Value ?? "";
        if (!path.StartsWith("/api", StringComparison.OrdinalIgnoreCase))
            return false;

        // Exclusions are prefix matches that ignore case. For example, an entry "/api/health" also
        // excludes "/api/healthz".
        return !settings.ExcludePaths.Any(excluded =>
            path.StartsWith(excluded, StringComparison.OrdinalIgnoreCase));
    }

    private static ApiCallDto BuildApiCall(HttpContext context, int durationMs)
    {
        var method = context.Request.Method;
        // The path is capped at 500 characters before parsing, so the entity name and key come
        // from the truncated path.
        var path = Truncate(context.Request.Path.Value ?? "", MaxPathLength);

        ParseApiPath(path, method, out var entityName, out var operation, out var entityKey);

        return new ApiCallDto
        {
            UserCode = context.User.FindFirst("UserCode")?.Value ?? "",
            Method = method,
            Path = path,
            StatusCode = context.Response.StatusCode,
            Duration = durationMs,
            EntityName = entityName,
            Operation = operation,
            EntityKey = Truncate(entityKey, MaxEntityKeyLength),
            IpAddress = context.Connection.RemoteIpAddress?.ToString() ?? "",
            UserAgent = Truncate(context.Request.Headers.UserAgent.ToString(), MaxUserAgentLength),
            Version = AppVersion.FromRequest(context),
            CreatedAt = DateTime.Now
        };
    }

    /// <summary>
    /// HandledException wins when both keys are set. ExceptionHandlingMiddleware sets one or the
    /// other, depending on the status.
    /// </summary>
    private static Exception? FailureOf(HttpContext context) =>
        context.Items["HandledException"] as Exception ?? context.Items["UnhandledException"] as Exception;

    private static async Task RecordErrorAsync(HttpContext context, IServiceProvider services, ApiCallDto apiCall, Exception exception)
    {
        var method = apiCall.Method;
        var path = apiCall.Path;
        var statusCode = apiCall.StatusCode;
        var userCode = apiCall.UserCode;
        var ipAddress = apiCall.IpAddress;
        var userAgent = apiCall.UserAgent;

        if (services.GetService<IErrorLogRepository>() is not { } errorLogRepository)
            return;

        await errorLogRepository.RecordErrorAsync(new ErrorLogDto
        {
            Severity = statusCode >= 500 ? "Error" : "Warning",
            ExceptionType = exception.GetType().Name,
            Message = exception.Message,
            StackTrace = exception.StackTrace ?? "",
            Method = method,
            Path = path,
            StatusCode = statusCode,
            UserCode = userCode,
            IpAddress = ipAddress,
            UserAgent = userAgent,
            ErrorCode = context.Items["ErrorCode"] as string ?? "",
            Version = BeasBusiness.Others.Shared.AppVersion.Current
        });
    }

    private static string Truncate(string value, int maxLength) =>
        value.Length <= maxLength ? value : value[..maxLength];

    private static void ParseApiPath(string path, string method, out string entityName, out string operation, out string entityKey)
    {
        entityName = "";
        entityKey = "";
        
        operation = method.ToUpperInvariant() switch
        {
            "GET" => "Read",
            "POST" => "Create",
            "PUT" or "PATCH" => "Update",
            "DELETE" => "Delete",
            _ => method
        };

        var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // Example: "/api/sales/orders/42/lines" splits into api, sales, orders, 42, lines, so the
        // entity is "orders" and the key "42/lines". With fewer than three segments, only the
        // operation derived from the verb is set.
        if (parts.Length < 3)
            return;

        entityName = parts[2];
        
        if (parts.Length < 4)
            return;

        // Auth routes name the entity from the fourth segment and map it to an operation whatever
        // the verb. For example, POST /api/x/auth/logout becomes Auth/logout with Delete. The
        // segment match is case-sensitive, and no key is set.
        if (entityName.Equals("auth", StringComparison.OrdinalIgnoreCase))
        {
            entityName = "Auth/" + parts[3];

            operation = parts[3] switch
            {
                "login" => "Create",
                "logout" => "Delete",
                "validate" => "Read",
                _ => operation
            };
            return;
        }

        if (entityName.Equals("navigation", StringComparison.OrdinalIgnoreCase))
        {
            entityName = "Navigation/" + parts[3];
            return;
        }

        // The key is every segment after the entity, rejoined with slashes, and is later capped at
        // 200 characters.
        entityKey = string.Join("/", parts[3..]);
    }
}
