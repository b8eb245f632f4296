/*
 * Limits repeated guessing of the API key. The authentication handler calls RecordFailure for each
 * wrong key. McpApiKeyThrottleMiddleware runs before authentication and calls IsBlocked for
 * MCP-path requests that IsApiKeyRequest recognises, then answers a blocked client with a
 * rate-limited error and a Retry-After header. The state is a concurrent map from client key to an
 * Attempts record, and each record is locked while it is read or changed. A window starts at a
 * client's first failure and has a fixed length. After it ends, the next failure starts a fresh
 * window from zero.
 */
using System.Collections.Concurrent;
using ValdaVex.Infrastructure.Errors;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;

namespace ValdaVex.Mcp.Auth;

/// <summary>
/// Counts rejected API-key attempts per client and blocks a client that reaches the configured
/// limit until its window ends.
/// </summary>
/// <remarks>
/// Only failed attempts are counted. The limit is read on each call, so changing it takes effect
/// immediately.
/// </remarks>
public sealed class McpApiKeyThrottle
{
    // Above this many tracked clients, expired entries are swept after each recorded failure.
    private const int PruneThreshold = 10000;

    private readonly IOptionsMonitor<McpOptions> options;
    private readonly TimeProvider timeProvider;
    /// <summary>
    /// Keys are IP strings or the fixed fallback, compared ordinally.
    /// </summary>
    private readonly ConcurrentDictionary<string, Attempts> attempts = new(StringComparer.Ordinal);

    public McpApiKeyThrottle(IOptionsMonitor<McpOptions> options, TimeProvider timeProvider)
    {
        this.options = options;
        this.timeProvider = timeProvider;
    }

    /// <summary>
    /// The remote peer, or a fixed key when it cannot be resolved.
    /// </summary>
    /// <remarks>
    /// Behind a reverse proxy the peer is the proxy, so every caller shares one counter.
    /// </remarks>
    public static string ClientKey(HttpContext context) =>
        context.Connection.RemoteIpAddress?.ToString() ?? "unknown";

    /// <summary>
    /// Whether the request used the API-key scheme, without authenticating it.
    /// </summary>
    /// <remarks>
    /// Keyed on both headers, matching <see cref="McpApiKeyAuthenticationHandler.HandleAuthenticateAsync"/>,
    /// where a fixed user stands in for the user-code header, so a Bearer token that never opened
    /// the scheme is not counted against the caller.
    /// </remarks>
    public static bool IsApiKeyRequest(HttpRequest request, string? fixedUser = null)
    {
        // This is the same prefix test the handler makes, so a request it ignores is never
        // throttled here.
        if (!request.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return false;

        // A Bearer token without both headers, or the company header and a fixed user, belongs to
        // another scheme.
        return !string.IsNullOrEmpty(request.Headers[McpApiKeyAuthenticationHandler.CompanyDbHeader].ToString())
            && (fixedUser is not null || !string.IsNullOrEmpty(request.Headers[McpApiKeyAuthenticationHandler.UserCodeHeader].ToString()));
    }

    /// <summary>
    /// Whether this client has exhausted its budget, and how long until the window resets.
    /// </summary>
    public bool IsBlocked(string client, out TimeSpan retryAfter)
    {
        retryAfter = TimeSpan.Zero;

        // No entry means the client has not failed within a live window, or its entry has already
        // been removed.
        if (!attempts.TryGetValue(client, out var recorded))
            return false;

        var now = timeProvider.GetUtcNow();
        lock (recorded)
        {
            // An expired entry is dropped when it is examined.
            if (now >= recorded.WindowEnd)
            {
                // Removing by key and value only removes the entry if the key still maps to this
                // same record object.
                attempts.TryRemove(new KeyValuePair<string, Attempts>(client, recorded));
                return false;
            }

            // For example, with a limit of 5, four failures still let requests through, and after
            // the fifth the next request is blocked.
            if (recorded.Failures < Limit.PermitLimit)
                return false;

            // The wait is the time left in the current window, not a fresh full window.
            retryAfter = recorded.WindowEnd - now;
            return true;
        }
    }

    /// <summary>
    /// Counts one failure. Only called when a key was presented and did not match.
    /// </summary>
    public void RecordFailure(string client)
    {
        var now = timeProvider.GetUtcNow();
        // The window length is read on each call, like the limit.
        var window = TimeSpan.FromMinutes(Limit.WindowMinutes);

        // A new record's window starts at this failure, and its count goes from zero to one below.
        var recorded = attempts.GetOrAdd(client, _ => new Attempts(now + window));
        lock (recorded)
        {
            // An expired record that was never removed is reused by restarting its window and
            // count.
            if (now >= recorded.WindowEnd)
            {
                recorded.WindowEnd = now + window;
                recorded.Failures = 0;
            }

            recorded.Failures++;
        }

        // The sweep only runs past the threshold, so small maps keep their expired entries until
        // IsBlocked examines them.
        if (attempts.Count > PruneThreshold)
            Prune(now);
    }

    private McpApiKeyRateLimitOptions Limit => options.CurrentValue.ApiKeyRateLimit;

    /// <summary>The user the key acts as when one is configured, read as the handler reads it.</summary>
    internal string? FixedUser => McpApiKeySettings.FixedUser(options.CurrentValue);

    /// <summary>
    /// ConcurrentDictionary allows enumeration while other threads add or remove entries.
    /// </summary>
    private void Prune(DateTimeOffset now)
    {
        foreach (var entry in attempts)
        {
            if (now >= entry.Value.WindowEnd)
                attempts.TryRemove(entry);
        }
    }

    /// <summary>
    /// Mutable per-client state. Callers lock on the instance itself before touching either
    /// property.
    /// </summary>
    private sealed class Attempts(DateTimeOffset windowEnd)
    {
        public DateTimeOffset WindowEnd { get; set; } = windowEnd;
        public int Failures { get; set; }
    }
}

/// <summary>
/// Refuses API-key requests from a blocked client before they reach authentication.
/// </summary>
public sealed class McpApiKeyThrottleMiddleware
{
    private readonly RequestDelegate next;
    private readonly McpApiKeyThrottle throttle;
    private readonly PathString mcpPath;
    private readonly ILogger<McpApiKeyThrottleMiddleware> logger;

    public McpApiKeyThrottleMiddleware(
        RequestDelegate next,
        McpApiKeyThrottle throttle,
        IOptions<McpOptions> options,
        ILogger<McpApiKeyThrottleMiddleware> logger)
    {
        this.next = next;
        this.throttle = throttle;
        // The path is read once through IOptions, so a changed path needs a restart, unlike the
        // limit.
        mcpPath = new PathString(options.Value.Path);
        this.logger = logger;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        // StartsWithSegments matches "/mcp" and "/mcp/x" but not "/mcpx".
        if (context.Request.Path.StartsWithSegments(mcpPath) && McpApiKeyThrottle.IsApiKeyRequest(context.Request, throttle.FixedUser))
        {
            var client = McpApiKeyThrottle.ClientKey(context);
            if (throttle.IsBlocked(client, out var retryAfter))
            {
                // Seconds are rounded up and at least 1. For example, 2.3 s becomes 3, and 0.2 s
                // becomes 1.
                var seconds = Math.Max(1, (int)Math.Ceiling(retryAfter.TotalSeconds));
                logger.LogWarning(
                    "MCP API key attempts from {Client} are blocked for {Seconds}s after repeated failures",
                    client, seconds);

                // The invariant culture keeps the header a plain integer.
                context.Response.Headers.RetryAfter = seconds.ToString(System.Globalization.CultureInfo.InvariantCulture);

                await Infrastructure.Errors.ApiErrorWriter.WriteAsync(context,
                    RateLimitedError.Create(context, seconds));
                // Returning without calling next means authentication never runs, so a blocked
                // request adds no further failure.
                return;
            }
        }

        await next(context);
    }
}
