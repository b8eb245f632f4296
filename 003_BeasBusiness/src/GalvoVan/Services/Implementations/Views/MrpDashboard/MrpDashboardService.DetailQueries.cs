/*
 * Builds and runs read-only Entity Framework queries over MRP detail lines. It fetches lines for
 * one item and version, for a list of item codes, or for overdue supply lines capped at
 * MaxOverdueSupplies. Each query is projected by DetailRows into DetailRow and executed by
 * LoadDetailRowsAsync, which trims the string columns after fetching. Other helpers load lookup
 * dictionaries of item group names, business partner names and work order products. The internal
 * query methods only compose an IQueryable and leave running it to the caller.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item.ItemGroup;
using BeasBusiness.Models.MrpDetail;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.MrpDashboard;

public partial class MrpDashboardService : IMrpDashboardRepository
{
    /// <summary>
    /// Composes DetailsQuery with LoadDetailRowsAsync, so the database is hit once, when
    /// ToListAsync runs.
    /// </summary>
    private Task<List<DetailRow>> LoadDetailsAsync(
        int scenarioId, string itemCode, string itemVersion,
        CancellationToken cancellationToken)
        => LoadDetailRowsAsync(
            DetailsQuery(scenarioId, itemCode, itemVersion), cancellationToken);

    /// <summary>
    /// Compares trimmed database columns with the arguments, so itemCode and itemVersion must be
    /// passed already trimmed. A stored "A100  " then matches "A100", but a passed " A100" matches
    /// nothing.
    /// </summary>
    internal IQueryable<DetailRow> DetailsQuery(
        int scenarioId, string itemCode, string itemVersion)
        => DetailRows(beasContext.MrpDetails
            .AsNoTracking()
            .Where(d =>
                d.ScenarioId == scenarioId &&
                d.ItemCode.Trim() == itemCode &&
                d.Version.Trim() == itemVersion)
            // Mirror the grid order so the panel lines line up with the
            // row they were clicked from.
            .OrderBy(d => d.ItemCode)
            .ThenBy(d => d.Version)
            .ThenBy(d => d.Position));

    // A sub-item clicked from an explosion line is fetched by item code
    // alone, without its version.
    private Task<List<DetailRow>> LoadDetailsOfItemsAsync(
        int scenarioId, List<string> itemCodes, CancellationToken cancellationToken)
        => LoadDetailRowsAsync(
            DetailsOfItemsQuery(scenarioId, itemCodes), cancellationToken);

    /// <summary>
    /// The version is not filtered, so every version of each listed code is returned. An empty
    /// itemCodes list matches no rows.
    /// </summary>
    internal IQueryable<DetailRow> DetailsOfItemsQuery(
        int scenarioId, List<string> itemCodes)
        => DetailRows(beasContext.MrpDetails
            .AsNoTracking()
            .Where(d =>
                d.ScenarioId == scenarioId &&
                itemCodes.Contains(d.ItemCode.Trim()))
            .OrderBy(d => d.ItemCode)
            .ThenBy(d => d.Version)
            .ThenBy(d => d.Position));

    // Supply lines (purchase or production inflow) whose date has already
    // passed, oldest first. Records beyond the cap are not fetched.
    private Task<List<DetailRow>> LoadOverdueSuppliesAsync(
        int scenarioId, DateTime today,
        CancellationToken cancellationToken)
        => LoadDetailRowsAsync(
            OverdueSuppliesQuery(scenarioId, today), cancellationToken);

    /// <summary>
    /// The strict less-than leaves out lines dated today. A line counts as supply when purchase
    /// plus production inflow, with nulls read as 0, is positive: purchase null and production 5
    /// gives 5 and passes. Take follows the full ordering, so the cap keeps the oldest lines.
    /// </summary>
    internal IQueryable<DetailRow> OverdueSuppliesQuery(
        int scenarioId, DateTime today)
        => DetailRows(beasContext.MrpDetails
            .AsNoTracking()
            .Where(d =>
                d.ScenarioId == scenarioId &&
                d.Date < today &&
                (d.PurchaseInflow ?? 0) + (d.ProductionInflow ?? 0) > 0)
            .OrderBy(d => d.Date)
            .ThenBy(d => d.ItemCode)
            .ThenBy(d => d.Version)
            .ThenBy(d => d.Position)
            .Take(MaxOverdueSupplies));

    // Runs an IQueryable<DetailRow> and trims its string columns.
    private static async Task<List<DetailRow>> LoadDetailRowsAsync(
        IQueryable<DetailRow> lines, CancellationToken cancellationToken)
    {
        // Trimming is done in memory after the query, because the projection returns the stored
        // values untrimmed.
        var rows = await lines.ToListAsync(cancellationToken);
        foreach (var line in rows)
        {
            // ItemCode and ItemVersion are trimmed without a null check, unlike the four columns
            // below, so they must be non-null here.
            line.ItemCode = line.ItemCode.Trim();
            line.ItemVersion = line.ItemVersion.Trim();
            line.FlowType = line.FlowType?.Trim();
            line.TableRef = line.TableRef?.Trim();
            line.Name = line.Name?.Trim();
            line.Info = line.Info?.Trim();
        }

        return rows;
    }

    // Explicit columns keep the SQL small.
    private static IQueryable<DetailRow> DetailRows(IQueryable<MrpDetailDB> lines) =>
        lines.Select(d => new DetailRow
        {
            ItemCode = d.ItemCode,
            ItemVersion = d.Version,
            Position = d.Position,
            FlowType = d.Art,
            TableRef = d.TableRef,
            Name = d.Name,
            Info = d.Info,
            Date = d.Date,
            RequirementDate = d.RequirementDate,
            BalanceBefore = d.OnHand ?? 0,
            BalanceAfter = d.Balance ?? 0,
            Inflow = (d.PurchaseInflow ?? 0) + (d.ProductionInflow ?? 0),
            Outflow = (d.ProductionOutflow ?? 0) + (d.SalesDemand ?? 0),
            DocEntry = d.DocEntry,
            LineNum = d.LineNum,
            Supplier = d.Supplier,
            WhsCode = d.WhsCode,
            Approved = d.Approved,
            DemandQty = d.DemandQty,
            CoveredQty = d.CoveredQty,
            WorkOrder = d.WorkOrder ?? 0,
            WorkOrderPosition = d.WorkOrderPosition ?? 0,
        });

    // Names of all item groups, by group code.
    private async Task<Dictionary<int, string>> LoadGroupNamesAsync(
        CancellationToken cancellationToken)
        => await beasContext.ItemGroups
            .AsNoTracking()
            .ToDictionaryAsync(
                g => (int)g.GroupCode,
                g => g.GroupName ?? string.Empty,
                cancellationToken);

    // Names of the given business partners. Blank codes are skipped;
    // unknown codes are left out.
    private async Task<Dictionary<string, string>> LoadSupplierNamesAsync(
        IEnumerable<string> cardCodes,
        CancellationToken cancellationToken)
    {
        // Blank codes are dropped, and the rest are trimmed and deduplicated before querying. For
        // example, [" C1", "C1", ""] becomes ["C1"].
        var codes = cardCodes
            .Where(code => !string.IsNullOrWhiteSpace(code))
            .Select(code => code.Trim())
            .Distinct()
            .ToList();

        // Returns an empty dictionary without a database round trip when no usable code remains.
        if (codes.Count == 0)
        {
            return [];
        }

        // Matches CardCode exactly against the trimmed codes. A code with no partner simply gets
        // no entry, and a null CardName becomes an empty string.
        return await beasContext.BusinessPartners
            .AsNoTracking()
            .Where(bp => codes.Contains(bp.CardCode))
            .ToDictionaryAsync(
                bp => bp.CardCode,
                bp => bp.CardName ?? string.Empty,
                cancellationToken);
    }

    // Product of each work order position, keyed by WorkOrderKey.
    private async Task<Dictionary<string, string>> LoadWorkOrderProductsAsync(
        IEnumerable<int> workOrders,
        CancellationToken cancellationToken)
    {
        // Duplicate work order numbers are removed so each is sent to the database once.
        var docEntries = workOrders.Distinct().ToList();

        // An empty input returns an empty dictionary without querying.
        if (docEntries.Count == 0)
        {
            return [];
        }

        // Fetches every position of the listed work orders, not only those referenced by detail
        // lines.
        var positions = await WorkOrderProductsQuery(docEntries)
            .ToListAsync(cancellationToken);

        // Positions with a blank item code are skipped. The key combines doc entry and line number
        // through WorkOrderKey, so each pair must occur only once or ToDictionary throws.
        return positions
            .Where(p => !string.IsNullOrWhiteSpace(p.ItemCode))
            .ToDictionary(
                p => WorkOrderKey(p.DocEntry, p.LineNumber),
                p => p.ItemCode.Trim());
    }

    /// <summary>
    /// Projects just doc entry, line number and item code, and returns the query without running
    /// it.
    /// </summary>
    internal IQueryable<WorkOrderProduct> WorkOrderProductsQuery(List<int> docEntries)
        => beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(p => docEntries.Contains(p.DocEntry))
            .Select(p => new WorkOrderProduct
            {
                DocEntry = p.DocEntry,
                LineNumber = p.LineNumber,
                ItemCode = p.ItemCode,
            });
}
