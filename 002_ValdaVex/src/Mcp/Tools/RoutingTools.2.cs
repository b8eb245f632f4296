/*
 * Read-only MCP tools over routing data: operations, operation types, routing headers, and the
 * alternative resources, parallel resources, tools and utilities attached to operations. Every
 * tool follows the same path. It starts from a repository query and adds a Where for each
 * non-empty filter. It clamps the limit to 1..200 with a default of 50, then sorts, takes and
 * materializes the rows with ToListAsync inside McpToolExecutor.ExecuteJsonAsync. Filters stack,
 * so several given together must all match. The four operation-link tools share one repository and
 * differ only in their starting query and their tie-breaking position column.
 */
using System.ComponentModel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

[McpServerToolType]
public sealed class RoutingTools
{
    [McpServerTool(Name = "operations_search"), Description("Searches operations (routing steps) by code, description, or resource.")]
    public static Task<string> SearchOperationsAsync(
        IOperationsRepository operations,
        ILogger<RoutingTools> logger,
        [Description("Text contained in the operation code. Case-sensitive on HANA databases.")] string? code = null,
        [Description("Text contained in the operation description. Case-sensitive on HANA databases.")] string? description = null,
        [Description("Resource id to match exactly.")] string? resourceId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "operations_search", async () =>
        {
            // Null gives 50, and values outside 1..200 are pulled to the nearest bound: -5 returns
            // 1 row and 1000 returns 200.
            var rowLimit = Math.Clamp(limit ?? 50, 1, 200);
            var query = operations.Get();

            // Each Where narrows the previous one. For example, code "A" plus resourceId "R1"
            // returns only operations whose code contains A and whose resource is exactly R1.
            if (!string.IsNullOrEmpty(code))
            {
                query = query.Where(x => x.Code.Contains(code));
            }

            if (!string.IsNullOrEmpty(description))
            {
                // Rows with a null description never match a description filter, because the null
                // check short-circuits before Contains.
                query = query.Where(x => x.Description != null && x.Description.Contains(description));
            }

            if (!string.IsNullOrEmpty(resourceId))
            {
                // Exact match, unlike the code and description substring filters above.
                query = query.Where(x => x.ResourceId == resourceId);
            }

            // Ordering before Take means the limit keeps the lowest codes rather than whatever
            // order the database returns.
            return await query
                .OrderBy(x => x.Code)
                .Take(rowLimit)
                .ToListAsync(cancellationToken);
        });
    }

    [McpServerTool(Name = "operation_types_list"), Description("Lists operation types by code or description.")]
    public static Task<string> ListOperationTypesAsync(
        IOperationTypesRepository operationTypes,
        ILogger<RoutingTools> logger,
        [Description("Text contained in the operation type code. Case-sensitive on HANA databases.")] string? code = null,
        [Description("Text contained in the operation type description. Case-sensitive on HANA databases.")] string? description = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "operation_types_list", async () =>
        {
            var rowLimit = Math.Clamp(limit ?? 50, 1, 200);
            var query = operationTypes.Get();

            if (!string.IsNullOrEmpty(code))
            {
                // The substring rules are the same as in operations_search; this tool has no
                // resource filter.
                query = query.Where(x => x.Code.Contains(code));
            }

            if (!string.IsNullOrEmpty(description))
            {
                // As above, a null description excludes the row whenever a description filter is
                // given.
                query = query.Where(x => x.Description != null && x.Description.Contains(description));
            }

            return await query
                .OrderBy(x => x.Code)
                .Take(rowLimit)
                .ToListAsync(cancellationToken);
        });
    }

    [McpServerTool(Name = "routing_headers_search"), Description("Searches routing headers by item, type, or status.")]
    public static Task<string> SearchRoutingHeadersAsync(
        IRoutingHeadersRepository routingHeaders,
        ILogger<RoutingTools> logger,
        [Description("Text contained in the item code. Case-sensitive on HANA databases.")] string? itemCode = null,
        [Description("Routing type code to match exactly.")] string? type = null,
        [Description("Routing status code to match exactly.")] string? status = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "routing_headers_search", async () =>
        {
            var rowLimit = Math.Clamp(limit ?? 50, 1, 200);
            var query = routingHeaders.Get();

            if (!string.IsNullOrEmpty(itemCode))
            {
                // Item code is matched as a substring, while type and status below must match
                // exactly; an item filter of "A1" matches both A1 and XA10.
                query = query.Where(x => x.ItemCode.Contains(itemCode));
            }

            if (!string.IsNullOrEmpty(type))
            {
                query = query.Where(x => x.Type == type);
            }

            if (!string.IsNullOrEmpty(status))
            {
                query = query.Where(x => x.Status == status);
            }

            // Headers are sorted only by item code, so rows that share an item code have no
            // defined order among themselves.
            return await query
                .OrderBy(x => x.ItemCode)
                .Take(rowLimit)
                .ToListAsync(cancellationToken);
        });
    }

    [McpServerTool(Name = "operation_alternative_list"), Description("Lists alternative resources configured on operations.")]
    public static Task<string> ListOperationAlternativesAsync(
        IOperationDALRORELRepository operationDalrorel,
        ILogger<RoutingTools> logger,
        [Description("Operation code to match exactly.")] string? operationCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "operation_alternative_list", async () =>
        {
            var rowLimit = Math.Clamp(limit ?? 50, 1, 200);
            // GetAlternativeResources supplies the starting query; the operation filter, sort and
            // limit are layered on top of it.
            var query = operationDalrorel.GetAlternativeResources();

            if (!string.IsNullOrEmpty(operationCode))
            {
                // With no operation code, alternatives for all operations are listed, up to the
                // limit.
                query = query.Where(x => x.OperationCode == operationCode);
            }

            // Rows are grouped by operation and then ordered by alternative position, e.g. OP10
            // positions 1 and 2 come before OP20 position 1. Take applies after this order, so a
            // limit can cut one operation's list partway.
            return await query
                .OrderBy(x => x.OperationCode)
                .ThenBy(x => x.AlternativePositionId)
                .Take(rowLimit)
                .ToListAsync(cancellationToken);
        });
    }

    [McpServerTool(Name = "operation_parallel_list"), Description("Lists parallel resources configured on operations.")]
    public static Task<string> ListOperationParallelsAsync(
        IOperationDALRORELRepository operationDalrorel,
        ILogger<RoutingTools> logger,
        [Description("Operation code to match exactly.")] string? operationCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "operation_parallel_list", async () =>
        {
            var rowLimit = Math.Clamp(limit ?? 50, 1, 200);
            // This tool has the same shape as operation_alternative_list but starts from the
            // parallel-resource query.
            var query = operationDalrorel.GetParallelResources();

            if (!string.IsNullOrEmpty(operationCode))
            {
                query = query.Where(x => x.OperationCode == operationCode);
            }

            // ParallelPositionId orders the entries within one operation after the operation-code
            // sort.
            return await query
                .OrderBy(x => x.OperationCode)
                .ThenBy(x => x.ParallelPositionId)
                .Take(rowLimit)
                .ToListAsync(cancellationToken);
        });
    }

    [McpServerTool(Name = "operation_tool_list"), Description("Lists tools assigned to operations.")]
    public static Task<string> ListOperationToolsAsync(
        IOperationDALRORELRepository operationDalrorel,
        ILogger<RoutingTools> logger,
        [Description("Operation code to match exactly.")] string? operationCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "operation_tool_list", async () =>
        {
            var rowLimit = Math.Clamp(limit ?? 50, 1, 200);
            // This tool starts from the operation-tool query; the filtering and limit rules match
            // the other operation-link tools.
            var query = operationDalrorel.GetTools();

            if (!string.IsNullOrEmpty(operationCode))
            {
                query = query.Where(x => x.OperationCode == operationCode);
            }

            // ToolPositionId breaks ties among the tools of the same operation.
            return await query
                .OrderBy(x => x.OperationCode)
                .ThenBy(x => x.ToolPositionId)
                .Take(rowLimit)
                .ToListAsync(cancellationToken);
        });
    }

    [McpServerTool(Name = "operation_utility_list"), Description("Lists utilities (auxiliary means) assigned to operations.")]
    public static Task<string> ListOperationUtilitiesAsync(
        IOperationDALRORELRepository operationDalrorel,
        ILogger<RoutingTools> logger,
        [Description("Operation code to match exactly.")] string? operationCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "operation_utility_list", async () =>
        {
            var rowLimit = Math.Clamp(limit ?? 50, 1, 200);
            // This tool starts from the utility query and otherwise follows the same filter, sort
            // and limit path.
            var query = operationDalrorel.GetUtilities();

            if (!string.IsNullOrEmpty(operationCode))
            {
                query = query.Where(x => x.OperationCode == operationCode);
            }

            // UtilityPositionId orders the utilities within each operation, and the limit is
            // applied only after both sorts.
            return await query
                .OrderBy(x => x.OperationCode)
                .ThenBy(x => x.UtilityPositionId)
                .Take(rowLimit)
                .ToListAsync(cancellationToken);
        });
    }
}
