using BeasBusiness.Models.Mcp;
using BeasBusiness.Services.Repositories.System.Mcp;

using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

using System.Diagnostics;
using System.Text.Json;

namespace ValdaVex.Mcp;

/// <summary>
/// Cross-cutting tool-call filters, in the ASP.NET-Core-middleware sense: they wrap
/// EVERY tool call - built-in and any user-defined tool added later - without the
/// individual tools knowing anything about them.
///
/// This is the reason the audit trail belongs here rather than in each tool: per-tool
/// code drifts and misses tools added later. The trail records who did what at the MCP
/// protocol layer, one row per call, in the database.
/// </summary>
public static class McpCallFilters
{
    /// <summary>Cap on the length of the audit source text built by <see cref="BuildSource"/>.</summary>
    private const int MaxSourceLength = 128;

    /// <summary>
    /// Records one row per tool call.
    ///
    /// The outcome is ERROR when the inner pipeline threw or returned a result with
    /// <see cref="CallToolResult.IsError"/> set; the message is the exception's or the
    /// text of the error result.
    /// </summary>
    public static McpRequestHandler<CallToolRequestParams, CallToolResult> AuditCalls(
        McpRequestHandler<CallToolRequestParams, CallToolResult> next)
    {
        return async (request, cancellationToken) =>
        {
            //capture the identity of the calling user BEFORE invoking the request
            var services = request.Services!;
            var httpContext = services.GetRequiredService<IHttpContextAccessor>().HttpContext;
            var user = httpContext?.User;
            var toolName = request.Params?.Name ?? string.Empty;
            var authMethod = user?.FindFirst("McpAuthMethod")?.Value
                ?? (user?.FindFirst("SessionId") is null ? null : "session");
            var clientInfo = request.Server.ClientInfo;

            //the request's audit source names the MCP client and how it authenticated, so
            //audit rows written while the tool runs are attributable to it
            if (httpContext != null)
            {
                // This is set before next runs so that audit rows written by the tool's own
                // services pick up this source.
                httpContext.Items["AuditSource"] = BuildSource(clientInfo, authMethod);
            }

            // The duration covers the whole inner pipeline, including any other filters it wraps,
            // but not the audit write.
            var stopwatch = Stopwatch.StartNew();
            CallToolResult? result = null;
            Exception? thrown = null;

            try
            {
                result = await next(request, cancellationToken).ConfigureAwait(false);
                return result;
            }
            catch (Exception exception)
            {
                thrown = exception;
                // throw; keeps the original stack trace; the finally block still writes the row
                // before the exception propagates.
                throw;
            }
            finally
            {
                //the TOOL's own failures may be reported by the SDK as results, so "Outcome"
                //keys off the actual exception as well as the result shape
                var entry = new McpCallLogDto
                {
                    CreatedAtUtc = DateTime.UtcNow,
                    UserCode = user?.FindFirst("UserCode")?.Value,
                    AuthMethod = authMethod,
                    ClientName = clientInfo?.Name,
                    ClientVersion = clientInfo?.Version,
                    OAuthClientId = user?.FindFirst("McpClientId")?.Value,
                    SessionId = request.Server.SessionId,
                    ToolName = toolName,
                    Arguments = request.Params?.Arguments is null
                        ? null
                        : JsonSerializer.Serialize(request.Params.Arguments),
                    Outcome = thrown is null && result?.IsError != true ? "OK" : "ERROR",
                    Message = thrown?.Message ?? ErrorText(result),
                    DurationMs = (int)stopwatch.ElapsedMilliseconds,
                };

                // The audit write happens in finally and is awaited, so every call, whether it
                // succeeded or failed, waits for its audit row.
                await RecordAsync(services, entry);
            }
        };
    }

    /// <summary>
    /// Strips personal data from a tool's result when the authenticated principal does NOT
    /// hold the explicit <c>mcp.personal-data</c> grant. The DECISION is
    /// <see cref="McpPersonalData.PlanFor"/> and the rewriting
    /// <see cref="McpPersonalData.Apply"/>; what happens here is plumbing, as a per-call
    /// filter so that tools added later are covered as well.
    /// </summary>
    public static McpRequestHandler<CallToolRequestParams, CallToolResult> RedactPersonalData(
        McpRequestHandler<CallToolRequestParams, CallToolResult> next)
    {
        return async (request, cancellationToken) =>
        {
            // Redaction is applied to the returned result only; an exception passes straight
            // through untouched.
            var result = await next(request, cancellationToken).ConfigureAwait(false);
            var user = request.Services!.GetRequiredService<IHttpContextAccessor>().HttpContext?.User;
            // This checks the raw claim and not a policy, so a principal without the claim always
            // gets the redacted plan.
            var grant = McpAuthorization.HasExplicitGrant(user, "mcp.personal-data");

            var plan = McpPersonalData.PlanFor(
                request.Params?.Name ?? string.Empty, request.Params?.Arguments, redactPersonalData: !grant);
            return McpPersonalData.Apply(result, plan);
        };
    }

    /// <summary>
    /// "MCP &lt;client&gt; &lt;version&gt; (&lt;auth method&gt;)" - client plus how it
    /// authenticated, truncated to MaxSourceLength.
    /// </summary>
    public static string BuildSource(Implementation? client, string? authMethod)
    {
        // TrimEnd removes the trailing space when Version is null: "MCP unknown client".
        var source = ("MCP " + (client?.Name ?? "unknown client") + " " + client?.Version).TrimEnd();
        if (!string.IsNullOrEmpty(authMethod))
        {
            source += " (" + authMethod + ")";
        }

        // Truncation can cut the auth-method suffix part-way, e.g. leaving " (sess".
        return source.Length <= MaxSourceLength ? source : source[..MaxSourceLength];
    }

    private static string? ErrorText(CallToolResult? result)
    {
        if (result is not { IsError: true })
        {
            return null;
        }

        // Non-text blocks are skipped, so an error result made only of images gives an empty
        // message.
        return string.Join(" ", result.Content.OfType<TextContentBlock>().Select(block => block.Text));
    }

    private static async Task RecordAsync(IServiceProvider services, McpCallLogDto call)
    {
        try
        {
            // A fresh scope is created because the request scope may already be disposing by the
            // time finally runs.
            await using var scope = services.GetRequiredService<IServiceScopeFactory>().CreateAsyncScope();
            await scope.ServiceProvider.GetRequiredService<IMcpCallLogsRepository>()
                .RecordAsync(call);
        }
        catch (Exception exception)
        {
            //auditing is best-effort - a failure here must never break the tool call itself
            services.GetRequiredService<ILoggerFactory>()
                .CreateLogger(typeof(McpCallFilters))
                .LogWarning(exception, "Could not record the MCP call to {ToolName}", call.ToolName);
        }
    }
}
