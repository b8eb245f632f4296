/*
 * Lists production time records for agents from two repositories. One tool reads time bookings,
 * which can be running or closed, and the other reads posted production time receipts. Both tools
 * clamp the row limit the same way and apply each optional filter only when it is given, so
 * filters that are all supplied combine as AND. They sort by a descending booking key before
 * capping the rows, then materialize the results inside McpToolExecutor.ExecuteJsonAsync.
 */
using System.ComponentModel;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// MCP tools exposing actual production times: running time bookings
/// (<c>V_ActiveWorkOrderTimes</c>) and posted production time receipts (<c>ProductionTimes</c>).
/// </summary>
[McpServerToolType]
public sealed class WorkOrderTimeTools
{
    [McpServerTool(Name = "active_work_order_times_list"), Description("Lists work order time bookings (time stamps), including running and closed ones, with personnel, resource, operation, and work order context.")]
    public static Task<string> ListActiveWorkOrderTimesAsync(IActiveWorkOrderTimesRepository activeWorkOrderTimes, ILogger<WorkOrderTimeTools> logger,
        [Description("Restrict to one personnel id.")] string? personnelId = null,
        [Description("Restrict to one work order DocEntry.")] int? docEntry = null,
        [Description("Maximum rows to return (1-200, default 50). Newest first.")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "active_work_order_times_list", async () =>
        {
            // Null becomes 50 and other values are held in 1..200, so -3 gives 1.
            var max = Math.Clamp(limit ?? 50, 1, 200);
            var query = activeWorkOrderTimes.Get();
            // An empty personnelId is ignored in the same way as null.
            if (!string.IsNullOrEmpty(personnelId)) query = query.Where(x => x.PersonnelId == personnelId);
            if (docEntry.HasValue) query = query.Where(x => x.DocEntry == docEntry.Value);
            // The newest rows are judged by the highest BookingId, and the cap is applied after
            // sorting.
            return await query.OrderByDescending(x => x.BookingId).Take(max).ToListAsync(cancellationToken);
        });

    [McpServerTool(Name = "production_times_list"), Description("Lists posted production time receipts (completed time bookings) with durations, quantities (good/scrap), personnel, and resource.")]
    public static Task<string> ListProductionTimesAsync(IProductionTimesRepository productionTimes, ILogger<WorkOrderTimeTools> logger,
        [Description("Restrict to one work order DocEntry.")] int? docEntry = null,
        [Description("Restrict to one personnel id.")] string? personnelId = null,
        [Description("Maximum rows to return (1-200, default 50). Newest first.")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "production_times_list", async () =>
        {
            var max = Math.Clamp(limit ?? 50, 1, 200);
            var query = productionTimes.Get();
            // On this entity, the tool's docEntry matches the BelnrId column and personnelId
            // matches PersId.
            if (docEntry.HasValue) query = query.Where(x => x.BelnrId == docEntry.Value);
            if (!string.IsNullOrEmpty(personnelId)) query = query.Where(x => x.PersId == personnelId);
            // BuchNrId serves as the recency key here, so the first row has the largest BuchNrId.
            return await query.OrderByDescending(x => x.BuchNrId).Take(max).ToListAsync(cancellationToken);
        });
}
