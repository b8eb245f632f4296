/*
 * Builds a twelve-month quality history for the item of one QC order. GetAsync reads the order's
 * item and produced date, and LastMonthShown picks the month the window ends on. OrdersOfItem
 * queries every dated order of that item inside the window, together with its Ok and Error sample
 * counts. ToMonth then folds each calendar month into totals plus its newest orders, and a month
 * with no orders gets no entry.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.QcOrder.QcOrderQualityEvolution;
using BeasBusiness.Services.Implementations.Entities;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using LinqKit;

namespace BeasBusiness.Services.Implementations.Entities.QcOrders;

public partial class QcOrderQualityEvolutionService : IQcOrderQualityEvolutionRepository
{
    private const int MonthsShown = 12;
    /// <summary>
    /// Caps only the orders listed per month; OrderCount, Ok and Error still cover every order of
    /// the month.
    /// </summary>
    private const int OrdersPerMonth = 5;

    private readonly BeasDbContext beasContext;
    private readonly TimeProvider timeProvider;

    public QcOrderQualityEvolutionService(BeasDbContext beasContext, TimeProvider timeProvider)
    {
        this.beasContext = beasContext;
        this.timeProvider = timeProvider;
    }

    public async Task<QcOrderQualityEvolutionDto?> GetAsync(int docEntry)
    {
        var anchor = await beasContext.QcOrders.AsNoTracking()
            .Where(order => order.DocEntry == docEntry)
            .Select(order => new OrderAnchor(order.ItemCode, order.ProducedDate))
            .FirstOrDefaultAsync();

        // An unknown DocEntry yields null rather than an empty history.
        if (anchor is null)
        {
            return null;
        }

        var itemCode = anchor.ItemCode.TrimEnd();
        var lastMonth = LastMonthShown(anchor.CreatedDate);
        // firstMonth is the exclusive upper bound, one month past lastMonth, so from lies twelve
        // months before it and the window holds exactly twelve whole months ending with lastMonth.
        var firstMonth = lastMonth.AddMonths(1);
        var from = firstMonth.AddMonths(-MonthsShown);

        var orders = await OrdersOfItem(itemCode, from, firstMonth).ToListAsync();
        // The query keeps only orders with a produced date, so the value is present here; each
        // order is bucketed by the first day of its month.
        var grouped = orders.GroupBy(order => FirstOfMonth(order.CreatedDate!.Value));

        return new QcOrderQualityEvolutionDto
        {
            ItemCode = itemCode,
            Months = grouped.OrderBy(month => month.Key).Select(ToMonth).ToList(),
        };
    }

    private DateTime LastMonthShown(DateTime? orderCreated)
    {
        var current = FirstOfMonth(timeProvider.GetLocalNow().DateTime);
        var order = FirstOfMonth(orderCreated ?? current);
        // An order month within the last twelve months, the current one included, keeps the window
        // ending at the current month: an order three months old still shows history up to now. An
        // order twenty months old, or one in a later month, moves the window to end at the order's
        // own month. A null date counts as the current month.
        return order <= current && order > current.AddMonths(-MonthsShown) ? current : order;
    }

    /// <summary>
    /// Newest orders sort by date and then by DocEntry, both descending, so orders on the same date
    /// list the higher DocEntry first.
    /// </summary>
    private static QcOrderQualityMonthDto ToMonth(global::System.Linq.IGrouping<DateTime, OrderOutcome> month) => new()
    {
        Year = month.Key.Year,
        Month = month.Key.Month,
        OrderCount = month.Count(),
        Ok = month.Sum(order => order.Ok),
        Error = month.Sum(order => order.Error),
        NewestOrders = month
            .OrderByDescending(order => order.CreatedDate)
            .ThenByDescending(order => order.DocEntry)
            .Take(OrdersPerMonth)
            .Select(order => new QcOrderQualityOrderDto
            {
                DocEntry = order.DocEntry,
                ChargeId = order.ChargeId!,
                CreatedDate = order.CreatedDate!.Value,
                Ok = order.Ok,
                Error = order.Error,
            })
            .ToList(),
    };

    // The item's dated orders from (inclusive) up to (exclusive), each with its released and
    // locked sample counts.
    private IQueryable<OrderOutcome> OrdersOfItem(string itemCode, DateTime start, DateTime upTo) =>
        from order in beasContext.QcOrders.AsNoTracking().AsExpandable()
        where order.ItemCode == itemCode && order.ProducedDate != null
              && order.ProducedDate >= start && order.ProducedDate < upTo
        select new OrderOutcome(order.DocEntry, order.ChargeId, order.ProducedDate,
            beasContext.QcOrderMeasurements.Count(m => m.ChargeId == order.ChargeId && m.DocumentNumber == order.DocumentNumber && QcSampleOutcome.IsOk.Invoke(m)),
            beasContext.QcOrderMeasurements.Count(m => m.ChargeId == order.ChargeId && m.DocumentNumber == order.DocumentNumber && QcSampleOutcome.IsError.Invoke(m)));

    /// <summary>
    /// Drops the day and time of day so that dates group and compare by calendar month.
    /// </summary>
    private static DateTime FirstOfMonth(DateTime date) => new(date.Year, date.Month, 1);

    private sealed record OrderAnchor(string ItemCode, DateTime? CreatedDate);

    internal sealed record OrderOutcome(int? DocEntry, string? ChargeId, DateTime? CreatedDate, int Ok, int Error);
}
