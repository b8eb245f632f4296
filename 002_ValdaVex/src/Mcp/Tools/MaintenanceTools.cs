/*
 * Exposes read-only MCP tools that search and list maintenance records: objects, orders, status
 * codes, internal and external maintenances, plans and plan history. Each tool runs its whole body
 * through McpToolExecutor.ExecuteJsonAsync, passing the logger and the tool's name. The body
 * starts from a repository's Get() query and narrows it with whichever optional exact-match
 * filters were supplied. It then sorts the result and hands it to McpPaging.ToPageAsync together
 * with skip, limit and the cancellation token. The methods are static and share no state, so each
 * call stands alone and can run in any order.
 */
using System.ComponentModel;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// The attributes on each method do two jobs: they register it under a fixed tool name with
/// read-only and idempotent hints, and they gate it behind a permission area at read level.
/// </summary>
[McpServerToolType]
public sealed class MaintenanceTools
{
    /// <summary>Searches maintenance objects.</summary>
    [McpServerTool(Name = "maintenance_objects_search", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Searches maintenance objects by maintenance id, status, or item.")]
    [RequirePermission("resources", AccessLevel.Read)]
    public static Task<CallToolResult> SearchMaintenanceObjectsAsync(
        IMaintenanceObjectsRepository maintenanceObjects,
        ILogger<MaintenanceTools> logger,
        [Description("Maintenance id to match exactly.")] string? maintenanceId = null,
        [Description("Status code to match exactly.")] string? status = null,
        [Description("Item code to match exactly.")] string? itemCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
    {
        // The lambda is deferred: the executor invokes it, so query building and paging happen
        // inside the executor's handling. The name string here repeats the attribute's Name, so
        // change both together.
        return McpToolExecutor.ExecuteJsonAsync(logger, "maintenance_objects_search", async () =>
        {
            // Each Where below reassigns the same query, so every supplied filter is added on top
            // of the previous ones and they combine with AND.
            var query = maintenanceObjects.Get();
            // IsNullOrEmpty treats an empty string the same as an omitted argument. With
            // maintenanceId = "" no filter is added and every object is eligible, so an empty id
            // can never be searched for.
            if (!string.IsNullOrEmpty(maintenanceId))
                query = query.Where(x => x.MaintenanceId == maintenanceId);
            if (!string.IsNullOrEmpty(status))
                query = query.Where(x => x.Status == status);
            if (!string.IsNullOrEmpty(itemCode))
                query = query.Where(x => x.ItemCode == itemCode);

            // A fixed sort order gives paging a stable sequence, so a later call with skip set to
            // the previous page's NextSkip continues where the last page ended.
            return await McpPaging.ToPageAsync(query.OrderBy(x => x.MaintenanceNumber), skip, limit, cancellationToken);
        });
    }

    /// <summary>Searches maintenance orders.</summary>
    [McpServerTool(Name = "maintenance_orders_search", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Searches maintenance orders by status or linked work order.")]
    [RequirePermission("resources", AccessLevel.Read)]
    public static Task<CallToolResult> SearchMaintenanceOrdersAsync(
        IMaintenanceOrdersRepository maintenanceOrders,
        ILogger<MaintenanceTools> logger,
        [Description("Status id to match exactly.")] int? status = null,
        [Description("Linked work order id to match exactly.")] int? workOrderId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
    {
        return McpToolExecutor.ExecuteJsonAsync(logger, "maintenance_orders_search", async () =>
        {
            // Status and workOrderId are nullable ints, so presence is tested with HasValue rather
            // than string emptiness.
            var query = maintenanceOrders.Get();
            // Unlike the string filters, zero is a real filter value here: status = 0 adds Status
            // == 0, and only null leaves the query unfiltered.
            if (status.HasValue)
                query = query.Where(x => x.Status == status.Value);
            if (workOrderId.HasValue)
                query = query.Where(x => x.WorkOrderId == workOrderId.Value);

            // The three sort keys set the row order within a maintenance number. For example, two
            // orders with the same MaintenanceNumber are ordered by PlanId, and if PlanId also
            // matches, by DocEntry.
            return await McpPaging.ToPageAsync(
                query.OrderBy(x => x.MaintenanceNumber).ThenBy(x => x.PlanId).ThenBy(x => x.DocEntry),
                skip, limit, cancellationToken);
        });
    }

    /// <summary>Lists maintenance status codes.</summary>
    [McpServerTool(Name = "maintenance_statuses_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Lists maintenance status codes with descriptions.")]
    [RequirePermission("maintenance-statuses", AccessLevel.Read)]
    public static Task<CallToolResult> ListMaintenanceStatusesAsync(IMaintenanceStatusesRepository maintenanceStatuses, ILogger<MaintenanceTools> logger, [Description("Maximum rows to return (1-200, default 50).")] int? limit = null, [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null, CancellationToken cancellationToken = default)
    {
        // Status codes take no filters. The query is sorted by StatusId only and then paged like
        // the other lists.
        return McpToolExecutor.ExecuteJsonAsync(logger, "maintenance_statuses_list", async () => await McpPaging.ToPageAsync(maintenanceStatuses.Get().OrderBy(x => x.StatusId), skip, limit, cancellationToken));
    }

    /// <summary>Searches internal maintenances.</summary>
    [McpServerTool(Name = "internal_maintenances_search", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Searches internal maintenances by status, item, or business partner.")]
    [RequirePermission("internal-maintenance", AccessLevel.Read)]
    public static Task<CallToolResult> SearchInternalMaintenancesAsync(IInternalMaintenancesRepository internalMaintenances, ILogger<MaintenanceTools> logger, [Description("Status code to match exactly.")] string? status = null, [Description("Item code to match exactly.")] string? itemCode = null, [Description("Business partner card code to match exactly.")] string? cardCode = null, [Description("Maximum rows to return (1-200, default 50).")] int? limit = null, [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null, CancellationToken cancellationToken = default)
    {
        // Same build-filter-sort-page sequence as the object search, except the third optional
        // filter is the business partner card code.
        return McpToolExecutor.ExecuteJsonAsync(logger, "internal_maintenances_search", async () =>
        {
            // Status is a string code here, unlike the integer status id used for maintenance
            // orders.
            var query = internalMaintenances.Get();
            if (!string.IsNullOrEmpty(status))
                query = query.Where(x => x.Status == status);
            if (!string.IsNullOrEmpty(itemCode))
                query = query.Where(x => x.ItemCode == itemCode);
            if (!string.IsNullOrEmpty(cardCode))
                query = query.Where(x => x.CardCode == cardCode);

            return await McpPaging.ToPageAsync(query.OrderBy(x => x.MaintenanceNumber), skip, limit, cancellationToken);
        });
    }

    /// <summary>Searches external (subcontracted) maintenances.</summary>
    [McpServerTool(Name = "external_maintenances_search", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Searches external (subcontracted) maintenances by status, item, or business partner.")]
    [RequirePermission("external-maintenance", AccessLevel.Read)]
    public static Task<CallToolResult> SearchExternalMaintenancesAsync(IExternalMaintenancesRepository externalMaintenances, ILogger<MaintenanceTools> logger, [Description("Status code to match exactly.")] string? status = null, [Description("Item code to match exactly.")] string? itemCode = null, [Description("Business partner card code to match exactly.")] string? cardCode = null, [Description("Maximum rows to return (1-200, default 50).")] int? limit = null, [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null, CancellationToken cancellationToken = default)
    {
        // Mirrors the internal maintenance search against the external maintenances repository,
        // with the same three string filters and the same ordering.
        return McpToolExecutor.ExecuteJsonAsync(logger, "external_maintenances_search", async () =>
        {
            // Empty strings for status, itemCode or cardCode are ignored exactly as null would be.
            var query = externalMaintenances.Get();
            if (!string.IsNullOrEmpty(status))
                query = query.Where(x => x.Status == status);
            if (!string.IsNullOrEmpty(itemCode))
                query = query.Where(x => x.ItemCode == itemCode);
            if (!string.IsNullOrEmpty(cardCode))
                query = query.Where(x => x.CardCode == cardCode);

            return await McpPaging.ToPageAsync(query.OrderBy(x => x.MaintenanceNumber), skip, limit, cancellationToken);
        });
    }

    /// <summary>Lists maintenance plans of a maintenance object: intervals, validity and what each plan creates.</summary>
    [McpServerTool(Name = "maintenance_plans_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Lists the maintenance plans of a maintenance object (resource, tool or equipment): interval (every N pieces / hours / max days), validity, and what each plan creates (work orders, service calls, activities, interruptions) and how many days ahead.")]
    [RequirePermissionAny(AccessLevel.Read, "resources", "tools", "internal-maintenance", "external-maintenance")]
    public static Task<CallToolResult> ListMaintenancePlansAsync(
        IMaintenancePlansRepository maintenancePlans,
        ILogger<MaintenanceTools> logger,
        [Description("Maintenance number of the object. Omit to list the plans of every object.")] int? maintenanceNumber = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
    {
        // Access is granted when the caller holds read on any one of the four listed areas, not
        // all of them.
        return McpToolExecutor.ExecuteJsonAsync(logger, "maintenance_plans_list", async () =>
        {
            var query = maintenancePlans.Get();
            // The comparison uses the nullable value directly through lifted equality. It is only
            // reached when a value was supplied; when the argument is omitted, plans of every
            // object are returned.
            if (maintenanceNumber.HasValue)
                query = query.Where(x => x.MaintenanceNumber == maintenanceNumber);

            // Sorting by MaintenanceNumber first keeps each object's plans together. Within one
            // object the plans follow PlanId order.
            return await McpPaging.ToPageAsync(query.OrderBy(x => x.MaintenanceNumber).ThenBy(x => x.PlanId), skip, limit, cancellationToken);
        });
    }

    /// <summary>Lists the maintenance history of an object: the executed plan events (the History tab).</summary>
    [McpServerTool(Name = "maintenance_histories_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
    [Description("Lists the maintenance history of an object (the History tab): the events its plans produced, with date, type, plan and document number. Newest first.")]
    [RequirePermissionAny(AccessLevel.Read, "internal-maintenance", "external-maintenance")]
    public static Task<CallToolResult> ListMaintenanceHistoriesAsync(
        IMaintenanceHistoriesRepository maintenanceHistories,
        ILogger<MaintenanceTools> logger,
        [Description("Maintenance number of the object.")] int maintenanceNumber,
        [Description("Restrict to one plan id.")] string? planId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
    {
        // maintenanceNumber is a required non-nullable int, so history is always limited to a
        // single object. There is no way to list every object's history in one call.
        return McpToolExecutor.ExecuteJsonAsync(logger, "maintenance_histories_list", async () =>
        {
            // The object filter is applied up front with Where, before the optional planId
            // narrowing is added.
            var query = maintenanceHistories.Get().Where(x => x.MaintenanceNumber == maintenanceNumber);
            // An empty planId counts as omitted and returns events from all of the object's plans.
            if (!string.IsNullOrEmpty(planId))
                query = query.Where(x => x.PlanId == planId);

            // Newest first: events are sorted by Date descending, and HistoryCounter breaks ties.
            // For example, two events on the same date with counters 4 and 7 are returned with 7
            // before 4.
            return await McpPaging.ToPageAsync(query.OrderByDescending(x => x.Date).ThenByDescending(x => x.HistoryCounter), skip, limit, cancellationToken);
        });
    }
}
