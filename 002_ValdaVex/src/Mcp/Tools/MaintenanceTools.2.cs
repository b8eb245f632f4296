/*
 * Gives MCP clients read-only search tools over maintenance data: maintenance objects, maintenance
 * orders, maintenance status codes, and internal and external maintenances. Each tool starts from
 * its repository's Get() queryable, adds one Where clause per filter the caller supplied, orders
 * the rows, caps their count with a clamped limit, and runs the query inside
 * McpToolExecutor.ExecuteJsonAsync under the tool's name. Where a tool has filters they combine
 * with AND, and calling it with none returns the first rows of the whole set. The tools share no
 * state and can be called in any order.
 */
using System.ComponentModel;
using System.Text.Json;
using ValdaVex.Extensions;
using BeasBusiness.Models.Maintenance.MaintenanceStatus;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Holds only static tool methods; the attribute lets the MCP server discover them.
/// </summary>
[McpServerToolType]
public sealed class MaintenanceTools
{
    [McpServerTool(Name = "maintenance_objects_search"), Description("Searches maintenance objects by maintenance id, status, or item.")]
    public static Task<string> SearchMaintenanceObjectsAsync(
        IMaintenanceObjectsRepository maintenanceObjects,
        ILogger<MaintenanceTools> logger,
        [Description("Maintenance id to match exactly.")] string? maintenanceId = null,
        [Description("Status code to match exactly.")] string? status = null,
        [Description("Item code to match exactly.")] string? itemCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "maintenance_objects_search", async () =>
        {
            // Same cap as the other searches: null gives 50, 0 gives 1, 1000 gives 200.
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = maintenanceObjects.Get();

            // String filters are skipped when null or empty, so an empty string never means "match
            // a blank value"; a given value must match exactly.
            if (!string.IsNullOrEmpty(maintenanceId))
            {
                query = query.Where(x => x.MaintenanceId == maintenanceId);
            }

            if (!string.IsNullOrEmpty(status))
            {
                query = query.Where(x => x.Status == status);
            }

            if (!string.IsNullOrEmpty(itemCode))
            {
                query = query.Where(x => x.ItemCode == itemCode);
            }

            // Ordering by MaintenanceNumber before Take keeps the page deterministic: with limit
            // 10 the ten lowest numbers among the matching rows come back each time.
            var list = await query
                .OrderBy(x => x.MaintenanceNumber)
                .Take(take)
                .ToListAsync(cancellationToken);
            return list;
        });

    [McpServerTool(Name = "maintenance_orders_search"), Description("Searches maintenance orders by status or linked work order.")]
    public static Task<string> SearchMaintenanceOrdersAsync(
        IMaintenanceOrdersRepository maintenanceOrders,
        ILogger<MaintenanceTools> logger,
        [Description("Status id to match exactly.")] int? status = null,
        [Description("Linked work order id to match exactly.")] int? workOrderId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "maintenance_orders_search", async () =>
        {
            // Clamped the same way as in the object search, so the default page is 50 rows.
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = maintenanceOrders.Get();

            // These filters are integers, so HasValue decides rather than an emptiness check;
            // status 0 is a real filter value and only null skips it.
            if (status.HasValue)
            {
                query = query.Where(x => x.Status == status.Value);
            }

            if (workOrderId.HasValue)
            {
                // With both status and workOrderId given, a row must match both to be returned.
                query = query.Where(x => x.WorkOrderId == workOrderId.Value);
            }

            var list = await query
                .OrderBy(x => x.MaintenanceNumber)
                .Take(take)
                .ToListAsync(cancellationToken);
            return list;
        });

    [McpServerTool(Name = "maintenance_statuses_list"), Description("Lists maintenance status codes with descriptions.")]
    public static Task<string> ListMaintenanceStatusesAsync(
        IMaintenanceStatusesRepository maintenanceStatuses,
        ILogger<MaintenanceTools> logger,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "maintenance_statuses_list", async () =>
        {
            // This tool takes no filters, and the clamped limit is applied inline: by default only
            // the first 50 statuses by StatusId are returned, and a longer list needs a limit of
            // up to 200.
            var list = await maintenanceStatuses.Get()
                .OrderBy(x => x.StatusId)
                .Take(Math.Clamp(limit ?? 50, 1, 200))
                .ToListAsync(cancellationToken);
            return list;
        });

    [McpServerTool(Name = "internal_maintenances_search"), Description("Searches internal maintenances by status, item, or business partner.")]
    public static Task<string> SearchInternalMaintenancesAsync(
        IInternalMaintenancesRepository internalMaintenances,
        ILogger<MaintenanceTools> logger,
        [Description("Status code to match exactly.")] string? status = null,
        [Description("Item code to match exactly.")] string? itemCode = null,
        [Description("Business partner card code to match exactly.")] string? cardCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "internal_maintenances_search", async () =>
        {
            // Null gives 50 rows; anything beyond 200 is cut to 200.
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = internalMaintenances.Get();

            // Each optional filter narrows the result further; with status, itemCode and cardCode
            // all given, only rows matching all three values remain.
            if (!string.IsNullOrEmpty(status))
            {
                query = query.Where(x => x.Status == status);
            }

            if (!string.IsNullOrEmpty(itemCode))
            {
                query = query.Where(x => x.ItemCode == itemCode);
            }

            if (!string.IsNullOrEmpty(cardCode))
            {
                query = query.Where(x => x.CardCode == cardCode);
            }

            // Rows are sorted by MaintenanceNumber and then cut to take rows, so the lowest
            // numbers win when more rows match than the limit allows.
            var list = await query
                .OrderBy(x => x.MaintenanceNumber)
                .Take(take)
                .ToListAsync(cancellationToken);
            return list;
        });

    [McpServerTool(Name = "external_maintenances_search"), Description("Searches external (subcontracted) maintenances by status, item, or business partner.")]
    public static Task<string> SearchExternalMaintenancesAsync(
        IExternalMaintenancesRepository externalMaintenances,
        ILogger<MaintenanceTools> logger,
        [Description("Status code to match exactly.")] string? status = null,
        [Description("Item code to match exactly.")] string? itemCode = null,
        [Description("Business partner card code to match exactly.")] string? cardCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "external_maintenances_search", async () =>
        {
            // The same clamp as the other searches: null gives 50, 0 gives 1, 300 gives 200.
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = externalMaintenances.Get();

            // Filter handling mirrors the internal maintenance search step for step; only the
            // repository differs, and empty or null strings skip a filter.
            if (!string.IsNullOrEmpty(status))
            {
                query = query.Where(x => x.Status == status);
            }

            if (!string.IsNullOrEmpty(itemCode))
            {
                query = query.Where(x => x.ItemCode == itemCode);
            }

            if (!string.IsNullOrEmpty(cardCode))
            {
                query = query.Where(x => x.CardCode == cardCode);
            }

            // Ordering before Take gives a repeatable page; no matches yield an empty list, not an
            // error.
            var list = await query
                .OrderBy(x => x.MaintenanceNumber)
                .Take(take)
                .ToListAsync(cancellationToken);
            return list;
        });
}
