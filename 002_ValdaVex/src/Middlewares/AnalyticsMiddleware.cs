using BeasBusiness.Models.Analytics;
using BeasBusiness.Models.ErrorLog;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.Extensions.Options;

namespace ValdaVex.Middlewares;

/// <summary>
/// Times each /api call and records it with the tenant database it ran against; any failure while
/// recording is logged and swallowed, so analytics never changes the response the caller sees.
/// </summary>
public class AnalyticsMiddleware(RequestDelegate next)
{
    public async Task InvokeAsync(
        HttpContext context,
        IAnalyticsRepository analyticsService,
        IOptions<AnalyticsSettings> settings)
    {
        // Either switch being off disables tracking entirely; the request still runs.
        if (!settings.Value.Enabled || !settings.Value.TrackApiCalls)
        {
            await next(context);
            return;
        }

        var path = context.Request.Path.Value ?? "";
        if (!path.StartsWith("/api", StringComparison.OrdinalIgnoreCase))
        {
            await next(context);
            return;
        }

        if (settings.Value.ExcludePaths.Any(excluded =>
            path.StartsWith(excluded, StringComparison.OrdinalIgnoreCase)))
        {
            await next(context);
            return;
        }

        // Preflight requests carry no user claims and would only add noise.
        if (context.Request.Method == "OPTIONS")
        {
            await next(context);
            return;
        }

        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        // Timing covers the whole downstream pipeline, including the exception and error-shaping
        // middleware beneath it.
        await next(context);
        stopwatch.Stop();

        var tenant = context.User.FindFirst("CompanyDB")?.Value;
        // Requests without a tenant claim (unauthenticated or rejected by auth) are not recorded,
        // because the record needs a tenant database to go into.
        if (string.IsNullOrEmpty(tenant)) return;

        try
        {
            var userCode = context.User.FindFirst("UserCode")?.Value ?? "";
            var method = context.Request.Method;
            var statusCode = context.Response.StatusCode;
            var ipAddress = context.Connection.RemoteIpAddress?.ToString() ?? "";
            var userAgent = context.Request.Headers.UserAgent.ToString();
            var durationMs = (int)stopwatch.ElapsedMilliseconds;
            var version = AppVersion.FromRequest(context);

            ParseApiPath(path, method, out var entityName, out var operation, out var entityKey);

            // Values are cut to 500, 500 and 200 characters before storing; the path is cut after
            // parsing so entity name and key come from the full path.
            if (path.Length > 500) path = path[..500];
            if (userAgent.Length > 500) userAgent = userAgent[..500];
            if (entityKey.Length > 200) entityKey = entityKey[..200];

            var dto = new ApiCallDto
            {
                UserCode = userCode,
                Method = method,
                Path = path,
                StatusCode = statusCode,
                Duration = durationMs,
                EntityName = entityName,
                Operation = operation,
                EntityKey = entityKey,
                IpAddress = ipAddress,
                UserAgent = userAgent,
                Version = version
            };

            await analyticsService.RecordApiCallAsync(dto);

            // Centrally record every five-xx AND four-xx response into the
            // error log. The ExceptionHandlingMiddleware stashes the caught
            // exception on HttpContext.Items["UnhandledException"]; we read
            // it here so the dashboard's error log fills in automatically.
            if (statusCode >= 400)
            {
                // An exception stored under "HandledException" takes precedence over
                // "UnhandledException". A 4xx or 5xx with neither item set leaves no error-log
                // row.
                var handled = context.Items.TryGetValue("HandledException", out var he)
                    ? he as Exception
                    : null;
                var ex = handled ?? (context.Items.TryGetValue("UnhandledException", out var ue)
                    ? ue as Exception
                    : null);

                if (ex is not null)
                {
                    // Resolved optionally, so a host without an error-log repository still records
                    // API calls.
                    var errorRepo = context.RequestServices.GetService<IErrorLogRepository>();
                    if (errorRepo is not null)
                    {
                        var errorDto = new ErrorLogDto
                        {
                            Severity = statusCode >= 500 ? "Error" : "Warning",
                            ExceptionType = ex.GetType().Name,
                            Message = ex.Message,
                            StackTrace = ex.StackTrace ?? "",
                            Method = method,
                            Path = path,
                            StatusCode = statusCode,
                            UserCode = userCode,
                            IpAddress = ipAddress,
                            UserAgent = userAgent
                        };

                        await errorRepo.RecordErrorAsync(errorDto);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Resolved here rather than injected, because this middleware is constructed once and
            // only needs a logger on the failure path.
            var logger = context.RequestServices.GetService<ILogger<AnalyticsMiddleware>>();
            logger?.LogWarning(ex, "Failed to record analytics for {Path}", path);
        }
    }

    /// <summary>
    /// Parses the API path to extract entity name, operation, and key.
    /// E.g. POST /api/renriza/Contracts/5 → entityName="Contracts", operation="Create", entityKey="5"
    /// </summary>
    private static void ParseApiPath(string path, string method, out string entityName, out string operation, out string entityKey)
    {
        // A path with fewer than three segments leaves the entity name and key empty.
        entityName = "";
        entityKey = "";

        // Determine operation from HTTP method
        operation = method.ToUpperInvariant() switch
        {
            "GET" => "Read",
            "POST" => "Create",
            "PUT" or "PATCH" => "Update",
            "DELETE" => "Delete",
            _ => method
        };

        // Path: /api/renriza/{EntityName}/{key}/... or /api/renriza/auth/login etc
        var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);

        // segments[0] = "api", [1] = "renriza"
        if (segments.Length >= 3)
        {
            // The third segment is taken whatever the first two are, e.g. /api/renriza/Items gives
            // "Items".
            entityName = segments[2];

            // Auth/Navigation = infrastructure endpoints. Keep them out of
            // the entity list by putting them in their own namespace.
            if (entityName.Equals("auth", StringComparison.OrdinalIgnoreCase)
                && segments.Length >= 4)
            {
                entityName = "Auth/" + segments[3];
                // Auth routes map to CRUD verbs by action, e.g. POST /api/renriza/auth/logout gives
                // "Auth/logout" and "Delete"; the match is case-sensitive, unlike the "auth"
                // check.
                operation = segments[3] switch
                {
                    "login" => "Create",
                    "logout" => "Delete",
                    "validate" => "Read",
                    _ => operation
                };
                return;
            }

            if (entityName.Equals("navigation", StringComparison.OrdinalIgnoreCase)
                && segments.Length >= 4)
            {
                entityName = "Navigation/" + segments[3];
                return;
            }

            // The key joins every remaining segment, e.g. /api/renriza/Orders/5/Lines gives "5/Lines".
            if (segments.Length >= 4)
            {
                // Everything after the entity name is the key or sub-resource
                entityKey = string.Join("/", segments[3..]);
            }
        }
    }
}
