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
                    ? (Reference: null, Name: t.Name.Trim())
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
    /// One entry per item group of the results, the rows without a group under a null code; a
    /// group without a known name shows an empty name. The largest shortage value comes first.
    /// </summary>
    private static List<MrpDashboardGroupDto> BuildGroups(
        List<ResultGroupTotals> groups,
        Dictionary<int, string> groupNames) =>
        groups
            .Select(g => new MrpDashboardGroupDto
            {
                GroupCode = g.GroupCode,
                GroupName = g.GroupCode is short code ? groupNames.GetValueOrDefault(code) ?? string.Empty : string.Empty,
                Items = g.Rows,
                ShortageItems = g.Shortage,
                ShortageQuantity = g.ShortageQuantity,
                ShortageValue = g.ShortageValue,
                StockValue = g.StockValue
            })
            .OrderByDescending(g => g.ShortageValue)
            .ThenByDescending(g => g.Items)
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

    /// <summary>
    /// The open planned orders (status null or 0) with their item's name and unit, earliest
    /// delivery first, at most MaxPlannedOrders; type "B" is a purchase, any other a production.
    /// </summary>
    internal IQueryable<MrpDashboardPlannedOrderDto> PlannedOrdersQuery() =>
        beasContext.MrpOrders.AsNoTracking()
            .Where(o => o.Status == null || o.Status == 0)
            .GroupJoin(beasContext.Items.AsNoTracking(), o => o.ItemCode, i => i.ItemCode, (o, items) => new { o, items })
            .SelectMany(x => x.items.DefaultIfEmpty(), (x, item) => new MrpDashboardPlannedOrderDto
            {
                Id = x.o.Id,
                ItemCode = x.o.ItemCode,
                ItemName = item != null ? item.ItemName : null,
                OrderType = x.o.Typ == "B" ? "PURCHASE" : "PRODUCTION",
                Quantity = x.o.Quantity ?? 0m,
                Uom = item != null ? item.InventoryUoMCode : null,
                DeliveryDate = x.o.DeliveryDate,
                CardCode = x.o.CardCode,
                Price = x.o.Price,
                Currency = x.o.Currency,
                WhsCode = x.o.WhsCode
            })
            .OrderBy(o => o.DeliveryDate)
            .ThenBy(o => o.Id)
            .Take(MaxPlannedOrders);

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
