/*
 * Exposes read-only MCP tools over MRP scenarios, orders, results, detail lines, inventory
 * reservations and scenario resource utilization. Each tool is a static method that receives its
 * repositories and a logger as parameters, declares a read permission, and runs its body through
 * McpToolExecutor.ExecuteJsonAsync under its tool name. Five tools start from a repository's Get()
 * query, add optional filters, fix a sort order and page with ToPageAsync. The utilization tool
 * first checks that the scenario exists, then loads its rows and filters, sorts and pages them in
 * memory with McpPaging.ToPage. The class keeps no state, so calls need no set order.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Views.MrpResourceUtilization;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools
{
    /// <summary>
    /// Static tool methods only; nothing is shared between calls, so each call stands alone.
    /// </summary>
    [McpServerToolType]
    public sealed class MrpTools
    {
        /// <summary>
        /// Every filter here is optional, and with none set the tool pages through all scenarios.
        /// </summary>
        [RequirePermission("mrp-scenarios", AccessLevel.Read)]
        [McpServerTool(Name = "mrp_scenarios_search", ReadOnly = true, Idempotent = true, OpenWorld = false)]
        [Description("Searches MRP scenarios by description, branch, or calculation status.")]
        public static Task<CallToolResult> SearchMrpScenariosAsync(
            IMrpScenariosRepository mrpScenarios,
            ILogger<MrpTools> logger,
            [Description("Text contained in the scenario description. Case-insensitive, matches anywhere in the text.")] string? description = null,
            [Description("Restrict to one branch id.")] int? branchId = null,
            [Description("Calculation status code to match exactly.")] string? calculationStatus = null,
            [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
            [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
            CancellationToken cancellationToken = default)
            => McpToolExecutor.ExecuteJsonAsync(logger, "mrp_scenarios_search", async () =>
            {
                // Each filter narrows the query by reassigning it, so the filters combine with
                // AND.
                var query = mrpScenarios.Get();
                // A null description is passed on to WhereContainsText unchanged, and that helper
                // decides whether it filters at all.
                query = query.WhereContainsText(description, x => x.Description);

                // HasValue is the test, so a branch id of 0 still filters to branch 0 rather than
                // being ignored.
                if (branchId.HasValue)
                {
                    query = query.Where(x => x.BranchId == branchId.Value);
                }

                // An empty string counts the same as null and adds no filter, so an exact match on
                // an empty status code can't be requested.
                if (!string.IsNullOrEmpty(calculationStatus))
                {
                    query = query.Where(x => x.CalculationStatus == calculationStatus);
                }

                // Sorting by Id before skipping gives each page a fixed position in the sequence,
                // so paging with NextSkip neither repeats nor drops rows as long as the data is
                // unchanged. skip and limit reach ToPageAsync exactly as the caller sent them.
                return await query.OrderBy(x => x.Id).ToPageAsync(skip, limit, cancellationToken);
            });

        /// <summary>
        /// Reads MRP orders but is gated by the mrp-scenarios permission, the same as the scenario
        /// tools.
        /// </summary>
        [RequirePermission("mrp-scenarios", AccessLevel.Read)]
        [McpServerTool(Name = "mrp_orders_search", ReadOnly = true, Idempotent = true, OpenWorld = false)]
        [Description("Searches MRP orders by order type, customer/vendor, or warehouse.")]
        public static Task<CallToolResult> SearchMrpOrdersAsync(
            IMrpOrdersRepository mrpOrders,
            ILogger<MrpTools> logger,
            [Description("Order type code to match exactly.")] string? orderType = null,
            [Description("Business partner card code to match exactly.")] string? cardCode = null,
            [Description("Warehouse code to match exactly.")] string? whsCode = null,
            [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
            [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
            CancellationToken cancellationToken = default)
            => McpToolExecutor.ExecuteJsonAsync(logger, "mrp_orders_search", async () =>
            {
                var query = mrpOrders.Get();
                // Each text filter is an exact equality test, skipped when the value is null or
                // empty. For example, orderType "" with cardCode "C1" filters on card code alone.
                if (!string.IsNullOrEmpty(orderType)) query = query.Where(x => x.OrderType == orderType);
                if (!string.IsNullOrEmpty(cardCode)) query = query.Where(x => x.CardCode == cardCode);
                if (!string.IsNullOrEmpty(whsCode)) query = query.Where(x => x.WhsCode == whsCode);

                return await query
                    .OrderBy(x => x.Id)
                    .ToPageAsync(skip, limit, cancellationToken);
            });

        /// <summary>
        /// Same paging and permission pattern, but the query always starts narrowed to one kind of
        /// result row.
        /// </summary>
        [RequirePermission("mrp-scenarios", AccessLevel.Read)]
        [McpServerTool(Name = "mrp_results_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
        [Description("Lists MRP calculation results, optionally filtered by scenario or business partner.")]
        public static Task<CallToolResult> ListMrpResultsAsync(
            IMrpResultsRepository mrpResults,
            ILogger<MrpTools> logger,
            [Description("Restrict to one MRP scenario id.")] int? scenarioId = null,
            [Description("Business partner card code to match exactly.")] string? cardCode = null,
            [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
            [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
            CancellationToken cancellationToken = default)
            => McpToolExecutor.ExecuteJsonAsync(logger, "mrp_results_list", async () =>
            {
                // DirectItem == 1 is applied before any caller filter and has no parameter to
                // switch it off, so rows with other DirectItem values never appear in this tool.
                var query = mrpResults.Get().Where(x => x.DirectItem == 1);
                if (scenarioId.HasValue) query = query.Where(x => x.ScenarioId == scenarioId.Value);
                if (!string.IsNullOrEmpty(cardCode)) query = query.Where(x => x.CardCode == cardCode);

                // Scenario, item code and item version make up the sort key. Rows that tie on all
                // three have no defined relative order, so a tie that falls across a page boundary
                // could shift between pages.
                return await query
                    .OrderBy(x => x.ScenarioId)
                    .ThenBy(x => x.ItemCode)
                    .ThenBy(x => x.ItemVersion)
                    .ToPageAsync(skip, limit, cancellationToken);
            });

        /// <summary>
        /// Unlike mrp_results_list, this query has no fixed pre-filter, so detail rows of every
        /// kind are returned unless docType narrows them.
        /// </summary>
        [RequirePermission("mrp-scenarios", AccessLevel.Read)]
        [McpServerTool(Name = "mrp_details_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
        [Description("Lists MRP result detail lines, optionally filtered by scenario or document type.")]
        public static Task<CallToolResult> ListMrpDetailsAsync(
            IMrpDetailsRepository mrpDetails,
            ILogger<MrpTools> logger,
            [Description("Restrict to one MRP scenario id.")] int? scenarioId = null,
            [Description("Document type code to match exactly.")] string? docType = null,
            [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
            [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
            CancellationToken cancellationToken = default)
            => McpToolExecutor.ExecuteJsonAsync(logger, "mrp_details_list", async () =>
            {
                var query = mrpDetails.Get();
                if (scenarioId.HasValue) query = query.Where(x => x.ScenarioId == scenarioId.Value);
                if (!string.IsNullOrEmpty(docType)) query = query.Where(x => x.DocType == docType);

                // Position comes last in the sort, so the lines of one scenario, item and version
                // come back in position order.
                return await query
                    .OrderBy(x => x.ScenarioId)
                    .ThenBy(x => x.ItemCode)
                    .ThenBy(x => x.Version)
                    .ThenBy(x => x.Position)
                    .ToPageAsync(skip, limit, cancellationToken);
            });

        /// <summary>
        /// Gated by the reservation-lines permission rather than mrp-scenarios.
        /// </summary>
        [RequirePermission("reservation-lines", AccessLevel.Read)]
        [McpServerTool(Name = "reservations_search", ReadOnly = true, Idempotent = true, OpenWorld = false)]
        [Description("Searches inventory reservations by item, warehouse, or base document.")]
        public static Task<CallToolResult> SearchReservationsAsync(
            IReservationsRepository reservations,
            ILogger<MrpTools> logger,
            [Description("Item code to match exactly.")] string? itemCode = null,
            [Description("Warehouse code to match exactly.")] string? warehouseCode = null,
            [Description("Base document entry (DocEntry) to match exactly.")] int? baseDocEntry = null,
            [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
            [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
            CancellationToken cancellationToken = default)
            => McpToolExecutor.ExecuteJsonAsync(logger, "reservations_search", async () =>
            {
                var query = reservations.Get();
                if (!string.IsNullOrEmpty(itemCode)) query = query.Where(x => x.ItemCode == itemCode);
                if (!string.IsNullOrEmpty(warehouseCode)) query = query.Where(x => x.WarehouseCode == warehouseCode);
                // baseDocEntry filters whenever it is supplied, including 0 or negative values.
                if (baseDocEntry.HasValue) query = query.Where(x => x.BaseDocEntry == baseDocEntry.Value);

                // Ordering by DocEntry, then LineNumber, keeps the lines of one reservation
                // document together and in line order across pages.
                return await query
                    .OrderBy(x => x.DocEntry)
                    .ThenBy(x => x.LineNumber)
                    .ToPageAsync(skip, limit, cancellationToken);
            });

        /// <summary>
        /// scenarioId is required here, unlike the optional scenario filters of the other tools.
        /// </summary>
        [RequirePermission("mrp-scenarios", AccessLevel.Read)]
        [McpServerTool(Name = "mrp_resource_utilizations_list", ReadOnly = true, Idempotent = true, OpenWorld = false)]
        [Description("Lists the resource utilization of an MRP scenario: per resource, the planned hours from forecast, sales and production demand against the calendar capacity of the planning window, with the load percentage and an overload flag. Most loaded resources first.")]
        public static Task<CallToolResult> ListMrpResourceUtilizationsAsync(
            IMrpResourceUtilizationsRepository utilizations,
            IMrpScenariosRepository scenarios,
            ILogger<MrpTools> logger,
            [Description("MRP scenario number (see mrp_scenarios_search).")] int scenarioId,
            [Description("True = only overloaded resources.")] bool overloadedOnly = false,
            [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
            [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
            CancellationToken cancellationToken = default)
            => McpToolExecutor.ExecuteJsonAsync(logger, "mrp_resource_utilizations_list", async () =>
            {
                // The explicit existence check turns an unknown scenario into a "not found" error.
                // Without it, a missing scenario and a scenario with no utilization rows would
                // both yield an empty page.
                var exists = await scenarios.Get().AnyAsync(x => x.Id == scenarioId, cancellationToken);
                if (!exists) throw new McpException($"MRP scenario {scenarioId} was not found.");

                // The repository returns all rows for the scenario at once, so the filter, sort
                // and paging below run in memory rather than in the database.
                var rows = await utilizations.GetAsync(scenarioId, cancellationToken);
                // When overloadedOnly is false the predicate is true for every row. A null
                // LoadPercent sorts as 0, so loads of 120, null and 80 come back as 120, 80, null.
                // An ordinal comparison of ResourceCode breaks ties, which makes the order
                // deterministic for equal loads.
                var filtered = rows
                    .Where(x => !overloadedOnly || x.IsOverloaded)
                    .OrderByDescending(x => x.LoadPercent ?? 0)
                    .ThenBy(x => x.ResourceCode, StringComparer.Ordinal)
                    .ToList();

                // The in-memory list is paged with McpPaging.ToPage, which takes the same skip and
                // limit parameters as the query-based tools.
                return McpPaging.ToPage(filtered, skip, limit);
            });
    }
}
