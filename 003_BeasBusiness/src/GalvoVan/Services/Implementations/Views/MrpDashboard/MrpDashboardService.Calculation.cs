using BeasBusiness.Models.Views.MrpDashboard;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.MrpDashboard;

// Dashboard calculation helpers shared by the main query flow.
public partial class MrpDashboardService : IMrpDashboardRepository
{
    // Expand the weekly buckets into a stable 18-column sequence.
    private static List<MrpDashboardBucketDto> BuildBuckets(WeekTotals? weeks)
    {
        // A missing week summary still yields eighteen zero buckets. When summaries are present,
        // both lists are indexed up to WeekBuckets, so they must hold at least that many entries.
        var quantities = weeks?.Quantities() ?? Enumerable.Repeat(decimal.Zero, WeekBuckets).ToList();
        var items = weeks?.Items() ?? Enumerable.Repeat(0, WeekBuckets).ToList();

        // Rebuild the fixed range so the UI can always render the same
        // eighteen columns.
        return Enumerable.Range(0, WeekBuckets)
            .Select(index => new MrpDashboardBucketDto
            {
                Index = index + 1,
                Quantity = quantities[index],
                Items = items[index]
            })
            .ToList();
    }

    // Group the already materialized detail rows by provenance and sort the
    // largest source first.
    private static List<MrpDashboardSourceDto> BuildSources(List<DetailTotals> totals) =>
        totals
            .GroupBy(t => t.Key?.Trim() ?? string.Empty)
            .Select(g => new MrpDashboardSourceDto
            {
                FlowType = g.Key,
                Lines = g.Sum(t => t.Lines),
                Quantity = g.Sum(t => t.Quantity),
                Items = g.Select(t => t.ItemCode.Trim()).Distinct().Count()
            })
            .OrderByDescending(s => s.Quantity)
            .ToList();

    // Keep the strongest customer drivers.
    private static List<MrpDashboardDriverDto> BuildCustomerDrivers(List<CustomerDemandTotals> customerDemand) =>
        customerDemand
            .GroupBy(t =>
                string.IsNullOrWhiteSpace(t.CardCode)
                    ? (Reference: (string?)null, Name: t.Name.Trim())
                    : (Reference: t.CardCode.Trim(), Name: (string?)null))
            .Select(g =>
            {
                // The group name is taken from the row with the largest single line. So a customer
                // listed under several spellings is labelled by its biggest order, not by its
                // first or last row.
                var label = g.MaxBy(t => t.LargestLine)!.Name.Trim();
                return new MrpDashboardDriverDto
                {
                    Key = g.Key.Reference ?? label,
                    Label = label,
                    Reference = g.Key.Reference,
                    Quantity = g.Sum(t => t.Quantity),
                    Lines = g.Sum(t => t.Lines),
                    Items = g.Select(t => t.ItemCode.Trim()).Distinct().Count()
                };
            })
            .OrderByDescending(d => d.Quantity)
            .Take(MaxDrivers)
            .ToList();

    // Work orders are identified by their number plus position. Reuse the
    // products already loaded for each work order.
    private static List<MrpDashboardDriverDto> BuildWorkOrderDrivers(
        List<WorkOrderDemandTotals> workOrderDemand,
        Dictionary<string, string> workOrderProducts) =>
        workOrderDemand
            .GroupBy(t => WorkOrderKey(t.WorkOrder, t.WorkOrderPosition))
            .Select(g => new MrpDashboardDriverDto
            {
                Key = g.Key,
                Label = g.Key,
                Reference = workOrderProducts.GetValueOrDefault(g.Key),
                Quantity = g.Sum(t => t.Quantity),
                Lines = g.Sum(t => t.Lines),
                Items = g.Select(t => t.ItemCode.Trim()).Distinct().Count()
            })
            .OrderByDescending(d => d.Quantity)
            .Take(MaxDrivers)
            .ToList();

    /// <summary>
    /// Link values of zero or below are dropped. Groups without a known name keep a null GroupName.
    /// Equal quantities fall back to the line count so the order stays predictable.
    /// </summary>
    private static List<MrpDashboardGroupDto> BuildGroups(
        List<ResultGroupTotals> groups,
        Dictionary<int, string> groupNames) =>
        groups
            .Where(g => g.GroupScenarioLink > 0)
            .Select(g => new MrpDashboardGroupDto
            {
                GroupScenarioLink = g.GroupScenarioLink,
                GroupName = groupNames.GetValueOrDefault(g.GroupScenarioLink),
                Quantity = g.Quantity,
                Lines = g.Lines
            })
            .OrderByDescending(g => g.Quantity)
            .ThenByDescending(g => g.Lines)
            .ToList();

    /// <summary>
    /// Each overdue line becomes one supply row in input order. Every line is assumed to carry a
    /// date, because the non-null assertion throws on a missing one. DaysLate counts whole days
    /// from the date part, e.g. today 10 March minus a 3 March supply gives 7.
    /// </summary>
    private static List<MrpDashboardSupplyLineDto> BuildOverdueSupplies(
        List<DetailRow> overdueLines,
        Dictionary<string, ResultRow> resultsByItem,
        DateTime today) =>
        overdueLines
            .Select(d =>
            {
                // Item details are optional: when the item has no result row, ItemName and Uom
                // stay null.
                var result = resultsByItem.GetValueOrDefault(d.ItemCode);
                return new MrpDashboardSupplyLineDto
                {
                    ItemCode = d.ItemCode,
                    ItemName = result?.ItemName,
                    FlowType = d.FlowType ?? string.Empty,
                    Name = d.Name,
                    Info = d.Info,
                    Quantity = d.Inflow,
                    Date = d.Date,
                    DaysLate = (today - d.Date!.Value.Date).Days,
                    DocEntry = d.DocEntry,
                    LineNum = d.LineNum,
                    Supplier = d.Supplier?.Trim(),
                    Uom = result?.Uom
                };
            })
            .ToList();

    // A scenario may have many result rows. The first non-empty currency is
    // sufficient for this aggregate currency panel.
    private async Task<string?> LoadCurrencyAsync(int scenarioId, CancellationToken cancellationToken) =>
        (await CurrencyQuery(scenarioId).FirstOrDefaultAsync(cancellationToken))?.Trim();

    /// <summary>
    /// Ordering by item code and version makes the first currency the same on every run. Without it
    /// the database could return any matching row.
    /// </summary>
    internal IQueryable<string> CurrencyQuery(int scenarioId) =>
        beasContext.MrpResults.AsNoTracking()
            .Where(r => r.ScenarioId == scenarioId && r.Currency != null && r.Currency.Trim() != "")
            .OrderBy(r => r.ItemCode)
            .ThenBy(r => r.ItemVersion)
            .Select(r => r.Currency);

    /// <summary>
    /// Planned orders are loaded whole with no scenario filter, so any narrowing has to come from
    /// PlannedOrdersQuery itself.
    /// </summary>
    private async Task<List<MrpDashboardPlannedOrderDto>> LoadPlannedOrdersAsync(CancellationToken cancellationToken) =>
        await PlannedOrdersQuery().ToListAsync(cancellationToken);

    // One grouped query provides the exploded/direct item counts and the current
    // shortage count per scenario.
    internal IQueryable<ScenarioResultCounts> ScenarioResultCountsQuery() =>
        beasContext.MrpResults.AsNoTracking()
            .GroupBy(r => r.ScenarioId)
            .Select(g => new ScenarioResultCounts
            {
                ScenarioId = g.Key,
                ItemsPlanned = g.Count(r => r.DirectItem == 1),
                ItemsExploded = g.Count(r => r.DirectItem != 1),
                ItemsShortage = g.Count(r => r.DirectItem == 1 && r.Balance < 0)
            });
}
