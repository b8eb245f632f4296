/*
 * Exposes four read-only MCP tools over shop-floor data: interruptions, time receipts, work order
 * time stamps and production times. Each tool starts from its repository's Get() query and adds
 * one Where clause per supplied filter. It then fixes a descending order and passes the query,
 * with skip and limit, to McpPaging.ToPageAsync inside McpToolExecutor.ExecuteJsonAsync. Filters
 * combine with AND, and a null or empty argument adds no clause, so calling a tool with no filters
 * pages through the whole set. The RequirePermission attributes name the permission and access
 * level each tool demands.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Interruption;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.Views;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Groups the interruption and time receipt searches; both methods are static, so their
/// repositories and loggers arrive as method parameters.
/// </summary>
[McpServerToolType]
public sealed class ShopFloorTools
{
	[RequirePermission("interruptions", AccessLevel.READ)]
	[McpServerTool(
		Name = "interruptions_search",
		ReadOnly = true,
		Idempotent = true,
		OpenWorld = false)]
	[Description("Searches resource interruptions (downtime events): resource, period, reason and the work order they hit, newest first. Use it to explain lost capacity or late operations.")]
	public static Task<CallToolResult> SearchInterruptionsAsync(
		IInterruptionsRepository interruptions,
		ILogger<ShopFloorTools> logger,
		[Description("Resource (APLATZ_ID) to match exactly.")] string? resourceId = null,
		[Description("Interruption reason id to match exactly.")] string? reasonId = null,
		[Description("Only interruptions that end on or after this date (ISO 8601).")] DateTime? fromDate = null,
		[Description("Only interruptions that start on or before this date (ISO 8601).")] DateTime? toDate = null,
		[Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
		[Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
		CancellationToken cancellationToken = default)
	{
		return McpToolExecutor.ExecuteJsonAsync(logger, "interruptions_search", async () =>
		{
			var query = interruptions.Get();

			// Each supplied filter wraps the previous query, so the filters combine with AND.
			if (!string.IsNullOrEmpty(resourceId))
			{
				query = query.Where(x => x.AplatzId == resourceId);
			}

			if (!string.IsNullOrEmpty(reasonId))
			{
				query = query.Where(x => x.ReasonId == reasonId);
			}

			// Together with the toDate clause this is an overlap test. An interruption is kept if
			// it ends on or after the start of fromDate's day or has no end yet (DateTo null), so
			// one that began before the window and is still open is included.
			if (fromDate.HasValue)
			{
				var from = fromDate.Value.Date;
				query = query.Where(x => x.DateTo == null || x.DateTo >= from);
			}

			if (toDate.HasValue)
			{
				// The time of day is dropped, one day is added and the comparison is strict, so
				// the whole toDate day counts: a toDate of day D at 14:00 becomes 00:00 of day
				// D+1, which keeps an interruption starting at 23:59 on day D.
				var to = toDate.Value.Date.AddDays(1);
				query = query.Where(x => x.DateFrom < to);
			}

			return await McpPaging.ToPageAsync(
				query
					.OrderByDescending(x => x.DateFrom)
					.ThenBy(x => x.AplatzId)
					.ThenBy(x => x.IntNr),
				skip, limit, cancellationToken);
		});
	}

	[RequirePermission("production-times", AccessLevel.READ)]
	[McpServerTool(
		Name = "time_receipts_search",
		ReadOnly = true,
		Idempotent = true,
		OpenWorld = false)]
	[Description("Searches time receipts (operation bookings from the Time Receipt screen): work order and operation, personnel, resource, start/end, duration, good and scrap quantity, and whether the booking was canceled. Newest first.")]
	public static Task<CallToolResult> SearchTimeReceiptsAsync(
		ITimeReceiptsRepository timeReceipts,
		ILogger<ShopFloorTools> logger,
		[Description("Work order DocEntry.")] int? docEntry = null,
		[Description("Personnel id to match exactly.")] string? personnelId = null,
		[Description("Resource id to match exactly.")] string? resourceId = null,
		[Description("Only bookings that start on or after this date (ISO 8601).")] DateTime? fromDate = null,
		[Description("Only bookings that start on or before this date (ISO 8601).")] DateTime? toDate = null,
		[Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
		[Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
		CancellationToken cancellationToken = default)
	{
		return McpToolExecutor.ExecuteJsonAsync(logger, "time_receipts_search", async () =>
		{
			var query = timeReceipts.Get();

			if (docEntry.HasValue)
			{
				query = query.Where(x => x.DocEntry == docEntry);
			}

			if (!string.IsNullOrEmpty(personnelId))
			{
				query = query.Where(x => x.PersonnelId == personnelId);
			}

			if (!string.IsNullOrEmpty(resourceId))
			{
				query = query.Where(x => x.ResourceId == resourceId);
			}

			// Unlike interruptions, time receipts are matched by start only, so a booking that
			// began before fromDate's day is excluded even if it ended inside the range.
			if (fromDate.HasValue)
			{
				var from = fromDate.Value.Date;
				query = query.Where(x => x.StartDateTime >= from);
			}

			if (toDate.HasValue)
			{
				// This uses the same whole-day end bound as the interruption search: bookings that
				// start before midnight after toDate's day are kept.
				var to = toDate.Value.Date.AddDays(1);
				query = query.Where(x => x.StartDateTime < to);
			}

			return await McpPaging.ToPageAsync(
				query.OrderByDescending(x => x.SystemNumber),
				skip, limit, cancellationToken);
		});
	}
}

/// <summary>
/// Lists time stamps and posted production times; like ShopFloorTools, its methods are static and
/// take their services as parameters.
/// </summary>
[McpServerToolType]
public sealed class WorkOrderTimeTools
{
	[RequirePermission("active-work-order-times", AccessLevel.READ)]
	[McpServerTool(
		Name = "active_work_order_times_list",
		ReadOnly = true,
		Idempotent = true,
		OpenWorld = false)]
	[Description("Lists work order time bookings (time stamps), including running and closed ones, with personnel, resource, operation, and work order context. Newest first.")]
	public static Task<CallToolResult> ListActiveWorkOrderTimesAsync(
		IActiveWorkOrderTimesRepository activeWorkOrderTimes,
		ILogger<WorkOrderTimeTools> logger,
		[Description("Restrict to one personnel id.")] string? personnelId = null,
		[Description("Restrict to one work order DocEntry.")] int? docEntry = null,
		[Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
		[Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
		CancellationToken cancellationToken = default)
	{
		return McpToolExecutor.ExecuteJsonAsync(logger, "active_work_order_times_list", async () =>
		{
			var query = activeWorkOrderTimes.Get();

			if (!string.IsNullOrEmpty(personnelId))
			{
				query = query.Where(x => x.PersonnelId == personnelId);
			}

			if (docEntry.HasValue)
			{
				query = query.Where(x => x.DocEntry == docEntry.Value);
			}

			return await McpPaging.ToPageAsync(
				query.OrderByDescending(x => x.BookingId),
				skip, limit, cancellationToken);
		});
	}

	[RequirePermission("production-times", AccessLevel.READ)]
	[McpServerTool(
		Name = "production_times_list",
		ReadOnly = true,
		Idempotent = true,
		OpenWorld = false)]
	[Description("Lists posted production time receipts (completed time bookings) with durations, quantities (good/scrap), personnel, and resource. Newest first.")]
	public static Task<CallToolResult> ListProductionTimesAsync(
		IProductionTimesRepository productionTimes,
		ILogger<WorkOrderTimeTools> logger,
		[Description("Restrict to one work order DocEntry.")] int? docEntry = null,
		[Description("Restrict to one personnel id.")] string? personnelId = null,
		[Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
		[Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
		CancellationToken cancellationToken = default)
	{
		return McpToolExecutor.ExecuteJsonAsync(logger, "production_times_list", async () =>
		{
			var query = productionTimes.Get();

			if (docEntry.HasValue)
			{
				// On production times, the work order DocEntry is matched against BelnrId and the
				// personnel id against PersId.
				query = query.Where(x => x.BelnrId == docEntry.Value);
			}

			if (!string.IsNullOrEmpty(personnelId))
			{
				query = query.Where(x => x.PersId == personnelId);
			}

			return await McpPaging.ToPageAsync(
				query.OrderByDescending(x => x.BuchNrId),
				skip, limit, cancellationToken);
		});
	}
}
