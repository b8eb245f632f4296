/*
 * Exposes read-only MRP data as MCP tools: scenarios, orders, calculation results, result detail
 * lines and inventory reservations. Each method follows one path. It clamps the limit to 1–200
 * with 50 as the default, starts from the repository's Get query and adds a Where clause for each
 * filter the caller supplied. It then sorts, takes the limit and runs the query through
 * McpToolExecutor.ExecuteJsonAsync, which gets the tool name and logger and yields the returned
 * string. String filters count as absent when null or empty, while integer filters count as absent
 * only when null. The tools hold no state and need no call order.
 */
using System.ComponentModel;
using BeasBusiness.Models.MrpDetail;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Read-only MCP tools over MRP scenarios, orders, results, and reservations.
/// </summary>
[McpServerToolType]
public sealed class MrpTools
{
    /// <summary>
    /// The description matches as a substring, while branch and calculation status must match
    /// exactly. All given filters combine with AND.
    /// </summary>
    [McpServerTool(Name = "mrp_scenarios_search"), Description("Searches MRP scenarios by description, branch, or calculation status.")]
    public static Task<string> SearchMrpScenariosAsync(
        IMrpScenariosRepository mrpScenarios,
        ILogger<MrpTools> logger,
        [Description("Text contained in the scenario description. Case-sensitive on HANA databases.")] string? description = null,
        [Description("Restrict to one branch id.")] int? branchId = null,
        [Description("Calculation status code to match exactly.")] string? calculationStatus = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "mrp_scenarios_search", async () =>
        {
            // For example, limit = 0 becomes 1, limit = 250 becomes 200, and no limit gives 50.
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = mrpScenarios.Get();
            if (!string.IsNullOrEmpty(description))
                query = query.Where(x => x.Description != null && x.Description.Contains(description));
            // Checking HasValue instead of testing for zero means branchId = 0 still filters to
            // branch 0.
            if (branchId.HasValue)
                query = query.Where(x => x.BranchId == branchId.Value);
            if (!string.IsNullOrEmpty(calculationStatus))
                query = query.Where(x => x.CalculationStatus == calculationStatus);
            // Ordering by Id before Take keeps the page stable, so the same arguments return the
            // lowest matching ids each time.
            return await query.OrderBy(x => x.Id).Take(take).ToListAsync(cancellationToken);
        });

    /// <summary>
    /// Every filter here is an exact match, so a partial order type, card code or warehouse code
    /// returns no rows. Filters given together combine with AND.
    /// </summary>
    [McpServerTool(Name = "mrp_orders_search"), Description("Searches MRP orders by order type, customer/vendor, or warehouse.")]
    public static Task<string> SearchMrpOrdersAsync(
        IMrpOrdersRepository mrpOrders,
        ILogger<MrpTools> logger,
        [Description("Order type code to match exactly.")] string? orderType = null,
        [Description("Business partner card code to match exactly.")] string? cardCode = null,
        [Description("Warehouse code to match exactly.")] string? whsCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "mrp_orders_search", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = mrpOrders.Get();
            if (!string.IsNullOrEmpty(orderType))
                query = query.Where(x => x.OrderType == orderType);
            if (!string.IsNullOrEmpty(cardCode))
                query = query.Where(x => x.CardCode == cardCode);
            if (!string.IsNullOrEmpty(whsCode))
                query = query.Where(x => x.WhsCode == whsCode);
            return await query.OrderBy(x => x.Id).Take(take).ToListAsync(cancellationToken);
        });

    /// <summary>
    /// A scenario id and a card code given together narrow the results to that partner within that
    /// scenario. A scenario id of 0 still filters, because only null skips the clause.
    /// </summary>
    [McpServerTool(Name = "mrp_results_list"), Description("Lists MRP calculation results, optionally filtered by scenario or business partner.")]
    public static Task<string> ListMrpResultsAsync(
        IMrpResultsRepository mrpResults,
        ILogger<MrpTools> logger,
        [Description("Restrict to one MRP scenario id.")] int? scenarioId = null,
        [Description("Business partner card code to match exactly.")] string? cardCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "mrp_results_list", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = mrpResults.Get();
            if (scenarioId.HasValue)
                query = query.Where(x => x.ScenarioId == scenarioId.Value);
            if (!string.IsNullOrEmpty(cardCode))
                query = query.Where(x => x.CardCode == cardCode);
            // Sorting by ScenarioId and then ItemCode keeps each scenario's rows together. When no
            // scenario is given, the 200-row cap can leave later scenarios out entirely.
            return await query.OrderBy(x => x.ScenarioId).ThenBy(x => x.ItemCode).Take(take).ToListAsync(cancellationToken);
        });

    [McpServerTool(Name = "mrp_details_list"), Description("Lists MRP result detail lines, optionally filtered by scenario or document type.")]
    public static Task<string> ListMrpDetailsAsync(
        IMrpDetailsRepository mrpDetails,
        ILogger<MrpTools> logger,
        [Description("Restrict to one MRP scenario id.")] int? scenarioId = null,
        [Description("Document type code to match exactly.")] string? docType = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "mrp_details_list", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = mrpDetails.Get();
            if (scenarioId.HasValue)
                query = query.Where(x => x.ScenarioId == scenarioId.Value);
            // The document type must match exactly, and an empty string counts as no filter.
            if (!string.IsNullOrEmpty(docType))
                query = query.Where(x => x.DocType == docType);
            // Position orders the detail lines within each scenario, so a scenario's lines come
            // back sorted by Position.
            return await query.OrderBy(x => x.ScenarioId).ThenBy(x => x.Position).Take(take).ToListAsync(cancellationToken);
        });

    /// <summary>
    /// All three filters are exact matches and combine with AND. Because baseDocEntry is checked
    /// with HasValue, a value of 0 is still applied as a filter.
    /// </summary>
    [McpServerTool(Name = "reservations_search"), Description("Searches inventory reservations by item, warehouse, or base document.")]
    public static Task<string> SearchReservationsAsync(
        IReservationsRepository reservations,
        ILogger<MrpTools> logger,
        [Description("Item code to match exactly.")] string? itemCode = null,
        [Description("Warehouse code to match exactly.")] string? warehouseCode = null,
        [Description("Base document entry (DocEntry) to match exactly.")] int? baseDocEntry = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default) =>
        McpToolExecutor.ExecuteJsonAsync(logger, "reservations_search", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = reservations.Get();
            if (!string.IsNullOrEmpty(itemCode))
                query = query.Where(x => x.ItemCode == itemCode);
            if (!string.IsNullOrEmpty(warehouseCode))
                query = query.Where(x => x.WarehouseCode == warehouseCode);
            if (baseDocEntry.HasValue)
                query = query.Where(x => x.BaseDocEntry == baseDocEntry.Value);
            // Sorting by DocEntry and then LineNumber returns the lines of one reservation
            // document together and in line order. A document cut off by the limit can therefore
            // come back with only its first lines.
            return await query.OrderBy(x => x.DocEntry).ThenBy(x => x.LineNumber).Take(take).ToListAsync(cancellationToken);
        });
}
