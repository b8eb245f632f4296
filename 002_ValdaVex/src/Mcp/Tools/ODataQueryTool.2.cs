/*
 * Exposes one MCP tool that runs a read-only OData query by sending an HTTP GET back to this same
 * server's /api/renriza/{set} endpoint, then returns the response body unchanged. The entity set
 * name is checked case-insensitively against the EDM model's container, and an unknown name fails
 * with the list of valid sets. Optional $filter, $select and $orderby are passed through together
 * with a clamped $top. The caller's Authorization header is forwarded, and a 401 or any other
 * failure status is turned into an McpException. The whole body runs inside
 * McpToolExecutor.ExecuteAsync under the tool name.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using ModelContextProtocol;
using ModelContextProtocol.Server;
using BeasBusiness.Data;
using Microsoft.OData.Edm;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Holds only static members; the lazily built entity-set dictionary is the only shared state,
/// created on first lookup and then reused by every call.
/// </summary>
[McpServerToolType]
public sealed class ODataQueryTool
{
    /// <summary>Name of the named HttpClient used for self-invocation.</summary>
    public const string SelfHttpClientName = "McpSelf";

    // Maps entity set names, case-insensitively, to canonical EDM casing so callers may
    // supply names in any case (e.g. "items", "Items", "ITEMS").
    private static readonly Lazy<Dictionary<string, string>> RenrizaEntitySets = new(() =>
        ODataEdmModel.GetRenrizaEdmModel()
            .EntityContainer
            .EntitySets()
            .ToDictionary(x => x.Name, x => x.Name, StringComparer.OrdinalIgnoreCase));

    /// <summary>
    /// The result is the backend's raw response string, so the JSON shape is whatever the OData
    /// endpoint produces.
    /// </summary>
    [McpServerTool(Name = "beas_odata_query")]
    [Description("Runs a read-only OData query against any ValdaVex entity set not covered by a dedicated tool. Supports $filter, $select, and $orderby with standard OData v4 syntax. Requires session-token authentication. Use small $top values and $select to keep responses compact.")]
    public static Task<string> QueryAsync(
        IHttpClientFactory httpClientFactory,
        IHttpContextAccessor httpContextAccessor,
        ILogger<ODataQueryTool> logger,
        [Description("Entity set name, e.g. 'Items', 'WorkOrders', 'Reservations'. Unknown names return the list of valid sets.")] string entitySet,
        [Description("OData $filter expression, e.g. \"Closed eq false and ItemCode eq 'ITM-001'\".")] string? filter = null,
        [Description("OData $select list, e.g. 'ItemCode,ItemName,OnHand'.")] string? select = null,
        [Description("OData $orderby expression, e.g. 'DocEntry desc'.")] string? orderby = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? top = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteAsync(logger, "beas_odata_query", async () =>
        {
            // The lookup both validates and normalizes the name: the URL uses the canonical name
            // from the model, never the caller's text, so only sets that exist in the EDM
            // container can appear in the path.
            if (!RenrizaEntitySets.Value.TryGetValue(entitySet, out var canonicalEntitySet))
            {
                // Sorting gives the error message a stable alphabetical list of the valid sets.
                var valid = string.Join(", ", RenrizaEntitySets.Value.Values.OrderBy(x => x));
                throw new McpException(
                    $"Unknown entity set '{entitySet}'. Available entity sets: {valid}");
            }

            // The request context is needed because the self-call address and the forwarded
            // Authorization header both come from it; outside a request the tool fails here before
            // anything is sent.
            var http = httpContextAccessor.HttpContext
                ?? throw new McpException("No HTTP context available.");

            // Build the query string straight from the raw inputs.
            var query = QueryString.Empty;
            if (!string.IsNullOrEmpty(filter))
                query = query.Add("$filter", filter);
            if (!string.IsNullOrEmpty(select))
                query = query.Add("$select", select);
            if (!string.IsNullOrEmpty(orderby))
                query = query.Add("$orderby", orderby);
            // Worked values: null gives 50, 0 gives 1, 500 gives 200 and 120 stays 120; $top is
            // always sent, so the backend never returns an unbounded set.
            var topValue = Math.Clamp(top ?? 50, 1, 200);
            query = query.Add("$top", topValue.ToString());

            // Scheme comes from the incoming request and the address from the local end of the
            // connection, so the self-call reaches this same server.
            var selfBase = new UriBuilder(http.Request.Scheme, http.Connection.LocalIpAddress?.ToString(), http.Connection.LocalPort).Uri.GetLeftPart(UriPartial.Authority);
            // ToUriComponent yields an escaped string such as "?$filter=...&$top=50", or just
            // "?$top=50" when no other option was given.
            var url = $"{selfBase}/api/renriza/{canonicalEntitySet}{query.ToUriComponent()}";

            var client = httpClientFactory.CreateClient(SelfHttpClientName);
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            // The caller's Authorization value is copied verbatim so the OData endpoint
            // authenticates the same identity; TryAddWithoutValidation skips header format
            // parsing.
            request.Headers.TryAddWithoutValidation("Authorization", http.Request.Headers.Authorization.ToString());
            request.Headers.TryAddWithoutValidation("Accept", "application/json");

            using var response = await client.SendAsync(request, cancellationToken);
            var payload = await response.Content.ReadAsStringAsync(cancellationToken);

            // The 401 check runs before the generic failure check so the caller gets the
            // session-token hint instead of a bare status code.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                throw new McpException(
                    "The OData query was rejected as unauthorized. This tool requires a session token (POST /api/renriza/auth/login); API-key authentication cannot use it.");

            // For other failures the message carries the numeric status and at most 500 characters
            // of the body.
            if (!response.IsSuccessStatusCode)
                throw new McpException(
                    $"OData query failed with HTTP {(int)response.StatusCode}: {Truncate(payload, 500)}");

            return payload;
        });

    /// <summary>
    /// For example, an 800-character body becomes its first 500 characters plus "…", while a body
    /// of 500 characters or fewer is returned as is.
    /// </summary>
    private static string Truncate(string value, int maxLength)
        => value.Length <= maxLength ? value : value[..maxLength] + "…";
}
