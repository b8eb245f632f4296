/*
 * Exposes read-only MCP tools that query Beas production resources and their downtimes through
 * repository queries. Each tool runs its body inside McpToolExecutor.ExecuteJsonAsync under its
 * tool name, and each is gated by a "resources" Get permission attribute. The two list tools
 * filter an IQueryable, give it a fixed sort order and hand it to ToPageAsync with the caller's
 * skip and limit. The single-item tool looks up one resource by its key.
 */
using System.ComponentModel;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.Extensions.Logging;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Read-only tools over Beas production resources (machines, work centers) and their downtimes.
/// </summary>
[McpServerToolType]
public sealed class ResourceTools
{
    /// <summary>
    /// Filters on search text when one is given, sorts by Code, and returns one page of rows.
    /// </summary>
    [McpServerTool(
        Name = "resources_list",
        ReadOnly = true,
        Idempotent = true,
        OpenWorld = false)]
    [Description("Lists Beas production resources (machines, work centers) with capacity, cost, and grouping data.")]
    [RequirePermission("resources", AccessLevel.Get)]
    public static Task<CallToolResult> ListResourcesAsync(
        IResourcesRepository resources,
        ILogger<ResourceTools> logger,
        [Description("Text contained in the resource code or description. Case-insensitive, matches anywhere in the text.")] string? search = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "resources_list", async () =>
        {
            // The query stays an IQueryable until ToPageAsync, so the filter and sort are composed
            // before the page is fetched.
            IQueryable<BeasBusiness.Models.Resource.ResourceDto> query = resources.Get();
            // Matches the search text in the code or the description.
            query = query.WhereContainsText(search, x => x.Code, x => x.Description);

            // Sorting by Code gives skip and limit a fixed row order, so consecutive pages follow
            // on from each other.
            return await query.OrderBy(x => x.Code).ToPageAsync(skip, limit, cancellationToken);
        });

    /// <summary>
    /// A missing resource comes back from GetByKeyAsync as null and is turned into an McpException
    /// that names the requested code.
    /// </summary>
    [McpServerTool(
        Name = "resources_get",
        ReadOnly = true,
        Idempotent = true,
        OpenWorld = false)]
    [Description("Gets one Beas production resource by its exact code.")]
    [RequirePermission("resources", AccessLevel.Get)]
    public static Task<CallToolResult> GetResourceAsync(
        IResourcesRepository resources,
        ILogger<ResourceTools> logger,
        [Description("Exact resource code.")] string code,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "resources_get", async () =>
            await resources.GetByKeyAsync(code) ?? throw new McpException($"Resource '{code}' was not found."));

    /// <summary>
    /// Can be narrowed to one resource, and returns downtimes newest first, one page at a time.
    /// </summary>
    [McpServerTool(
        Name = "resource_downtimes_list",
        ReadOnly = true,
        Idempotent = true,
        OpenWorld = false)]
    [Description("Lists resource downtimes (planned or unplanned stops) with reason and date range. Newest first.")]
    [RequirePermission("resources", AccessLevel.Get)]
    public static Task<CallToolResult> ListResourceDowntimesAsync(
        IResourceDowntimesRepository resourceDowntimes,
        ILogger<ResourceTools> logger,
        [Description("Restrict to one resource code.")] string? resourceCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "resource_downtimes_list", async () =>
        {
            IQueryable<BeasBusiness.Models.Resource.ResourceDowntime.ResourceDowntimeDto> query = resourceDowntimes.Get();
            // Null and empty string both mean no resource filter.
            if (!string.IsNullOrEmpty(resourceCode))
            {
                // This is an exact equality match on the code, unlike the substring search in
                // resources_list.
                query = query.Where(x => x.ResourceCode == resourceCode);
            }

            // Many downtimes can share a DateFrom, so the ResourceCode and InternalNumber
            // tie-breakers fix their order and keep skip-based pages consistent.
            return await query
                .OrderByDescending(x => x.DateFrom).ThenBy(x => x.ResourceCode).ThenBy(x => x.InternalNumber)
                .ToPageAsync(skip, limit, cancellationToken);
        });
}
