/*
 * Read-only MCP tools over the Beas resource and resource-downtime repositories. The two list
 * tools start from a repository query, add a Where only when a filter is non-empty, and clamp the
 * row count. They then sort, take and materialize the rows inside
 * McpToolExecutor.ExecuteJsonAsync, which also receives the logger and tool name and produces the
 * string reply. resources_get looks up a single key instead. Each call gets its repository as a
 * parameter, so nothing is shared between calls.
 */
using System.ComponentModel;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

[McpServerToolType]
public sealed class ResourceTools
{
    [McpServerTool(Name = "resources_list"), Description("Lists Beas production resources (machines, work centers) with capacity, cost, and grouping data.")]
    public static Task<string> ListResourcesAsync(
        IResourcesRepository resources,
        ILogger<ResourceTools> logger,
        [Description("Text contained in the resource code or description. Case-sensitive on HANA databases.")] string? search = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "resources_list", async () =>
        {
            // Null falls back to 50, and the value is then forced into 1..200: a limit of 0 yields
            // 1 row and 500 yields 200.
            var rowLimit = Math.Clamp(limit ?? 50, 1, 200);
            // The query is only composed here; nothing is fetched until ToListAsync, so the
            // optional Where becomes part of the same query.
            var query = resources.Get();

            // Null and empty search both skip filtering.
            if (!string.IsNullOrEmpty(search))
            {
                // A row matches if either field contains the text; the null check keeps Contains
                // from being called on a missing description.
                query = query.Where(x =>
                    x.Code.Contains(search) ||
                    (x.Description != null && x.Description.Contains(search)));
            }

            // Sorting before Take means the limit keeps the lowest codes rather than an arbitrary
            // subset.
            return await query
                .OrderBy(x => x.Code)
                .Take(rowLimit)
                .ToListAsync(cancellationToken);
        });
    }

    [McpServerTool(Name = "resources_get"), Description("Gets one Beas production resource by its exact code.")]
    public static Task<string> GetResourceAsync(
        IResourcesRepository resources,
        ILogger<ResourceTools> logger,
        [Description("Exact resource code.")] string code,
        CancellationToken cancellationToken = default)
    {
        // A null from GetByKeyAsync becomes an McpException naming the code, so a miss is reported
        // as a tool error rather than an empty reply.
        return McpToolExecutor.ExecuteJsonAsync(logger, "resources_get", async () =>
            await resources.GetByKeyAsync(code) ?? throw new ModelContextProtocol.McpException($"Resource '{code}' was not found."));
    }

    [McpServerTool(Name = "resource_downtimes_list"), Description("Lists resource downtimes (planned or unplanned stops) with reason and date range.")]
    public static Task<string> ListResourceDowntimesAsync(
        IResourceDowntimesRepository resourceDowntimes,
        ILogger<ResourceTools> logger,
        [Description("Restrict to one resource code.")] string? resourceCode = null,
        [Description("Maximum rows to return (1-200, default 50). Newest first.")] int? limit = null,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "resource_downtimes_list", async () =>
        {
            var rowLimit = Math.Clamp(limit ?? 50, 1, 200);
            var query = resourceDowntimes.Get();

            if (!string.IsNullOrEmpty(resourceCode))
            {
                // Exact equality, unlike the substring search in resources_list.
                query = query.Where(x => x.ResourceCode == resourceCode);
            }

            // Descending DateFrom puts the latest starts first, so with the default limit the 50
            // most recent downtimes are returned.
            return await query
                .OrderByDescending(x => x.DateFrom)
                .Take(rowLimit)
                .ToListAsync(cancellationToken);
        });
    }
}
