/*
 * Exposes read-only MCP tools that query routing data: operations, operation types, routing
 * headers, and the alternative resources, parallel resources, tools and utilities attached to
 * operations. Each tool is a static method that receives its repository and logger as injected
 * parameters, starts from the repository's base query, narrows it with optional filters, applies a
 * fixed ordering and hands the result to McpPaging.ToPageAsync. All of that runs inside
 * McpToolExecutor.ExecuteJsonAsync, which is given the same name as the method's McpServerTool
 * attribute. A null or empty filter argument is skipped, so a call with no arguments pages through
 * every row. No state is kept between calls.
 */
using System.ComponentModel;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>Read-only tools over the routing catalog (operations, operation types, routing headers, and operation resources).</summary>
[McpServerToolType]
public sealed class RoutingTools
{
    /// <summary>
    /// Declares the permission this tool needs, the "operation-catalogs" key at read-only level;
    /// the four operation_*_list tools below declare the same key, so one grant covers all five.
    /// </summary>
    [RequirePermission("operation-catalogs", AccessLevel.ReadOnly)]
    [McpServerTool(Name = "operations_search", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Searches operations (routing steps) by code, description, or resource.")]
    public static Task<CallToolResult> SearchOperationsAsync(
        IOperationsRepository operations,
        ILogger<RoutingTools> logger,
        [Description("Text contained in the operation code. Case-insensitive, matches anywhere in the text.")] string? code = null,
        [Description("Text contained in the operation description. Case-insensitive, matches anywhere in the text.")] string? description = null,
        [Description("Resource id to match exactly.")] string? resourceId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "operations_search", async () =>
        {
            // Each step below reassigns query to a narrower one, so the filters that are supplied
            // combine and a row must pass all of them.
            var query = operations.Get();
            // Code and description go through the shared McpSearch.WhereContainsText helper, while
            // resourceId below is an equality test, so a partial resource id matches nothing. The
            // selectors can be static lambdas because they capture nothing.
            query = McpSearch.WhereContainsText(query, code, static x => x.Code);
            query = McpSearch.WhereContainsText(query, description, static x => x.Description);
            // An empty resourceId counts as no filter, the same as null. The Where lambda captures
            // resourceId and so cannot be static.
            if (!string.IsNullOrEmpty(resourceId))
            {
                query = query.Where(x => x.ResourceId == resourceId);
            }

            // A fixed order is needed for skip and limit to page consistently between calls; with
            // skip 50 and limit 50 the caller gets rows 51 to 100 in code order.
            return await McpPaging.ToPageAsync(query.OrderBy(x => x.Code), skip, limit, cancellationToken);
        });

    /// <summary>
    /// Operation types are guarded by their own "operation-types" key rather than the operation
    /// catalog key.
    /// </summary>
    [RequirePermission("operation-types", AccessLevel.ReadOnly)]
    [McpServerTool(Name = "operation_types_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Lists operation types by code or description.")]
    public static Task<CallToolResult> ListOperationTypesAsync(
        IOperationTypesRepository operationTypes,
        ILogger<RoutingTools> logger,
        [Description("Text contained in the operation type code. Case-insensitive, matches anywhere in the text.")] string? code = null,
        [Description("Text contained in the operation type description. Case-insensitive, matches anywhere in the text.")] string? description = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "operation_types_list", async () =>
        {
            // Follows the same pattern as operations_search but has no exact-match filter; code
            // and description may be given together, and both must then match.
            var query = operationTypes.Get();
            query = McpSearch.WhereContainsText(query, code, static x => x.Code);
            query = McpSearch.WhereContainsText(query, description, static x => x.Description);

            return await McpPaging.ToPageAsync(query.OrderBy(x => x.Code), skip, limit, cancellationToken);
        });

    /// <summary>
    /// Routing headers need the separate "routing-headers" permission.
    /// </summary>
    [RequirePermission("routing-headers", AccessLevel.ReadOnly)]
    [McpServerTool(Name = "routing_headers_search", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Searches routing headers by item, type, or status.")]
    public static Task<CallToolResult> SearchRoutingHeadersAsync(
        IRoutingHeadersRepository routingHeaders,
        ILogger<RoutingTools> logger,
        [Description("Text contained in the item code. Case-insensitive, matches anywhere in the text.")] string? itemCode = null,
        [Description("Routing type code to match exactly.")] string? type = null,
        [Description("Routing status code to match exactly.")] string? status = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "routing_headers_search", async () =>
        {
            var query = routingHeaders.Get();
            // itemCode is a substring match, while type and status below are equality tests: a
            // type of "A" does not match a stored "AB".
            query = McpSearch.WhereContainsText(query, itemCode, static x => x.ItemCode);
            if (!string.IsNullOrEmpty(type))
            {
                query = query.Where(x => x.Type == type);
            }

            // The status filter is added after the type filter, and a row must satisfy both when
            // both are given.
            if (!string.IsNullOrEmpty(status))
            {
                query = query.Where(x => x.Status == status);
            }

            // Pages are ordered by item code only.
            return await McpPaging.ToPageAsync(query.OrderBy(x => x.ItemCode), skip, limit, cancellationToken);
        });

    [RequirePermission("operation-catalogs", AccessLevel.ReadOnly)]
    [McpServerTool(Name = "operation_alternative_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Lists alternative resources configured on operations.")]
    public static Task<CallToolResult> ListOperationAlternativesAsync(
        IOperationDALRORELRepository operationDalrorel,
        ILogger<RoutingTools> logger,
        [Description("Operation code to match exactly.")] string? operationCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "operation_alternative_list", async () =>
        {
            // Alternative-resource rows come from their own query on IOperationDALRORELRepository.
            // The parallel, tool and utility tools below call sibling methods on the same
            // repository with the same filter and ordering shape.
            var query = operationDalrorel.GetAlternativeResources();
            // Without operationCode the tool lists alternatives for every operation.
            if (!string.IsNullOrEmpty(operationCode))
            {
                query = query.Where(x => x.OperationCode == operationCode);
            }

            // ThenBy on the alternative position id gives a set order among several rows of one
            // operation, so paging does not move rows between pages.
            return await McpPaging.ToPageAsync(query.OrderBy(x => x.OperationCode).ThenBy(x => x.AlternativePositionId), skip, limit, cancellationToken);
        });

    [RequirePermission("operation-catalogs", AccessLevel.ReadOnly)]
    [McpServerTool(Name = "operation_parallel_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Lists parallel resources configured on operations.")]
    public static Task<CallToolResult> ListOperationParallelsAsync(
        IOperationDALRORELRepository operationDalrorel,
        ILogger<RoutingTools> logger,
        [Description("Operation code to match exactly.")] string? operationCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "operation_parallel_list", async () =>
        {
            // Reads the parallel-resource set from the same repository that serves the
            // alternatives.
            var query = operationDalrorel.GetParallelResources();
            if (!string.IsNullOrEmpty(operationCode))
            {
                query = query.Where(x => x.OperationCode == operationCode);
            }

            // Orders by operation code, then by the parallel position within an operation, so
            // skip-based pages stay stable.
            return await McpPaging.ToPageAsync(query.OrderBy(x => x.OperationCode).ThenBy(x => x.ParallelPositionId), skip, limit, cancellationToken);
        });

    [RequirePermission("operation-catalogs", AccessLevel.ReadOnly)]
    [McpServerTool(Name = "operation_tool_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Lists tools assigned to operations.")]
    public static Task<CallToolResult> ListOperationToolsAsync(
        IOperationDALRORELRepository operationDalrorel,
        ILogger<RoutingTools> logger,
        [Description("Operation code to match exactly.")] string? operationCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "operation_tool_list", async () =>
        {
            // Reads the tools assigned to operations from the same repository.
            var query = operationDalrorel.GetTools();
            if (!string.IsNullOrEmpty(operationCode))
            {
                query = query.Where(x => x.OperationCode == operationCode);
            }

            // Orders by operation code, then by the tool position within an operation.
            return await McpPaging.ToPageAsync(query.OrderBy(x => x.OperationCode).ThenBy(x => x.ToolPositionId), skip, limit, cancellationToken);
        });

    [RequirePermission("operation-catalogs", AccessLevel.ReadOnly)]
    [McpServerTool(Name = "operation_utility_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Lists utilities (auxiliary means) assigned to operations.")]
    public static Task<CallToolResult> ListOperationUtilitiesAsync(
        IOperationDALRORELRepository operationDalrorel,
        ILogger<RoutingTools> logger,
        [Description("Operation code to match exactly.")] string? operationCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "operation_utility_list", async () =>
        {
            // Reads the utility rows from the same repository; the filter matches the operation
            // code exactly and is skipped when empty.
            var query = operationDalrorel.GetUtilities();
            if (!string.IsNullOrEmpty(operationCode))
            {
                query = query.Where(x => x.OperationCode == operationCode);
            }

            // Orders by operation code, then by the utility position, matching the ordering of the
            // other three operation lists.
            return await McpPaging.ToPageAsync(query.OrderBy(x => x.OperationCode).ThenBy(x => x.UtilityPositionId), skip, limit, cancellationToken);
        });
}
