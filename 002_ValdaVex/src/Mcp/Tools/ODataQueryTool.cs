using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Data;
using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Http;
using Microsoft.OData.Edm;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ModelContextProtocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Stateless tool: every dependency arrives per call, and the only shared state is the lazily built
/// entity-set lookup and the compiled regex.
/// </summary>
[McpServerToolType]
public sealed class ODataQueryTool
{
    public const string SelfHttpClientName = "McpSelf";

    // Shown when the call is not backed by a Beas session - RENRIZA business permissions are
    // not mapped to the API key or the OAuth identity.
    internal const string SessionRequiredMessage = "The OData query needs a Beas session (POST /api/renriza/auth/login, sent as cookie or Bearer token). Calls authenticated with the MCP API key or OAuth cannot use this tool.";

    private const int MaxErrorMessageLength = 300;

    // The RENRIZA EDM container's entity set names - the single source of truth for what
    // this tool can query. Built lazily from the RENRIZA EDM model.
    private static readonly Lazy<Dictionary<string, string>> RenrizaEntitySets = new(
        () => ODataEdmModel.GetRenrizaEdmModel().EntityContainer.EntitySets()
            .ToDictionary(x => x.Name, x => x.Name, StringComparer.OrdinalIgnoreCase));

    // OData v4 exception bodies carry the fully qualified entity type name, e.g.
    // "The property X could not be found on type Vendor.Models.Item." - keep the
    // actionable part and drop the namespace noise.
    private static readonly Regex QualifiedTypeName = new(@"\b(?:[A-Za-z_]\w*\.){2,}([A-Za-z_]\w*)\b", RegexOptions.Compiled, TimeSpan.FromMilliseconds(100));

    [McpServerTool(Name = "beas_odata_query", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [RequirePermission("mcp.odata-query", AccessLevel.View)]
    [Description("Runs a read-only OData query against any ValdaVex entity set not covered by a dedicated tool. Supports $filter, $select, and $orderby with standard OData v4 syntax. Requires session-token authentication. Use small $top values and $select to keep responses compact.")]
    public static async Task<string> QueryAsync(
        IHttpClientFactory httpClientFactory,
        IHttpContextAccessor httpContextAccessor,
        IAuthorizationService authorizationService,
        IOptionsMonitor<Microsoft.AspNetCore.Authentication.Cookies.CookieAuthenticationOptions> cookieOptionsMonitor,
        IServer server,
        Microsoft.Extensions.Options.IOptions<McpOptions> mcpOptions,
        ILogger<ODataQueryTool> logger,
        [Description("Entity set name, e.g. 'Items', 'WorkOrders', 'Reservations'. Unknown names return the list of valid sets.")] string entitySet,
        [Description("OData $filter expression, e.g. \"Closed eq false and ItemCode eq 'ITM-001'\".")] string? filter = null,
        [Description("OData $select list, e.g. 'ItemCode,ItemName,OnHand'.")] string? select = null,
        [Description("OData $orderby expression, e.g. 'DocEntry desc'.")] string? orderby = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? top = null,
        CancellationToken cancellationToken = default)
        => await McpToolExecutor.ExecuteAsync(logger, "beas_odata_query", async () =>
        {
            // Permission is checked before the entity-set name is resolved, so the list of
            // available sets is only revealed to callers holding view access.
            await McpAuthorization.EnsureAsync(httpContextAccessor, authorizationService, "mcp.odata-query", AccessLevel.View);

            // Resolve the supplied name case-insensitively to the canonical entity set.
            if (!RenrizaEntitySets.Value.TryGetValue(entitySet, out var actualEntitySet))
            {
                // Sorted so the list reads the same on every failed call.
                var available = string.Join(", ", RenrizaEntitySets.Value.Values.OrderBy(x => x));
                throw new McpException($"Unknown entity set '{entitySet}'. Available entity sets: {available}");
            }

            var context = httpContextAccessor.HttpContext ?? throw new McpException("No HTTP context available.");

            // Assemble the OData query string.
            var query = QueryString.Empty;
            // Empty options are left out entirely rather than sent as blank parameters.
            if (!string.IsNullOrEmpty(filter)) query = query.Add("$filter", filter);
            if (!string.IsNullOrEmpty(select)) query = query.Add("$select", select);
            if (!string.IsNullOrEmpty(orderby)) query = query.Add("$orderby", orderby);

            // A missing top becomes 50 and anything outside 1-200 is pulled to the nearest bound,
            // e.g. 0 becomes 1 and 1000 becomes 200, so $top is always sent.
            var effectiveTop = Math.Clamp(top ?? 50, 1, 200);
            query = query.Add("$top", effectiveTop.ToString());

            // The URL uses the canonical set name from the EDM lookup, not the caller's spelling,
            // so casing differences never reach the route.
            var requestUri = $"{McpSelfBaseUrl.Resolve(mcpOptions.Value, server)}/api/renriza/{actualEntitySet}{query.ToUriComponent()}";

            // McpSelf authenticates with the ORIGINAL caller's session ticket.
            var client = httpClientFactory.CreateClient(SelfHttpClientName);
            var principal = context.User;
            // Only a cookie-authenticated principal can be re-protected as a cookie ticket below;
            // API key or OAuth identities would produce a token the RENRIZA endpoints do not accept,
            // so they are turned away before any request is built.
            if (principal.Identity?.AuthenticationType != CookieAuthenticationDefaults.AuthenticationScheme)
                throw new McpException(SessionRequiredMessage);

            // Protect the caller's principal as a cookie ticket and forward it as a Bearer token.
            var protector = cookieOptionsMonitor.Get(CookieAuthenticationDefaults.AuthenticationScheme);
            // The ticket reuses the caller's own principal, so the self-call runs with exactly the
            // caller's claims and RENRIZA permissions, never with the server's.
            var ticket = new Microsoft.AspNetCore.Authentication.AuthenticationTicket(principal, CookieAuthenticationDefaults.AuthenticationScheme);
            var token = protector.TicketDataFormat.Protect(ticket);

            using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            request.Headers.TryAddWithoutValidation("Authorization", $"Bearer {token}");
            request.Headers.TryAddWithoutValidation("Accept", "application/json");
            using var response = await client.SendAsync(request, cancellationToken);

            var body = await response.Content.ReadAsStringAsync(cancellationToken);

            // A 401 from the self-call means the forwarded ticket was not accepted, so the caller
            // gets the session hint rather than a generic HTTP error.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                logger.LogWarning("beas_odata_query on {EntitySet}: the internal call was rejected as unauthorized", actualEntitySet);
                throw new McpException(SessionRequiredMessage);
            }

            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("beas_odata_query on {EntitySet} failed with HTTP {Status}: {Body}", actualEntitySet, (int)response.StatusCode, body);
                throw new McpException(DescribeError((int)response.StatusCode, body));
            }

            return body;
        });

    /// <summary>
    /// Turns an OData error response into a message the AI client can act on, instead of
    /// a raw exception dump. 5xx responses are exception details the API deliberately keeps
    /// out of its responses; 4xx syntax/model errors are safe and actionable.
    /// </summary>
    internal static string DescribeError(int statusCode, string body)
    {
        // Server errors are reduced to the status code; the body goes only to the log written
        // before this call, so exception details never reach the AI client.
        if (statusCode >= 500)
            return $"The ValdaVex could not run this query (HTTP {statusCode}). The details were logged on the server.";

        string? message = null;
        try
        {
            using var document = JsonDocument.Parse(body);
            // Both casings of the error envelope are accepted; anything else, including a
            // non-object "error", leaves message null and yields the generic text.
            if (document.RootElement.TryGetProperty("Error", out var error) || document.RootElement.TryGetProperty("error", out error))
            {
                if (error.ValueKind == JsonValueKind.Object
                    && (error.TryGetProperty("Message", out var text) || error.TryGetProperty("message", out text))
                    && text.ValueKind == JsonValueKind.String)
                {
                    message = text.GetString();
                }
            }
        }
        catch (JsonException)
        {
            // Non-JSON body - fall through to the generic message below.
        }

        if (string.IsNullOrWhiteSpace(message))
            return $"OData query failed with HTTP {statusCode}. Check the filter, select and orderby syntax.";

        // Strip long namespace chains down to the type name.
        message = QualifiedTypeName.Replace(message, match => match.Groups[1].Value);
        // The cut is at 300 characters plus an ellipsis, so the returned message is at most 301
        // characters before the prefix is added.
        if (message.Length > MaxErrorMessageLength)
            message = message[..MaxErrorMessageLength] + "…";

        return $"OData query failed with HTTP {statusCode}: {message}";
    }
}
