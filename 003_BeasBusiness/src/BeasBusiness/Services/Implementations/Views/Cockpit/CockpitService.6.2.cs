/*
 * Computes cockpit KPI values for the last 7 days, last 30 days and year to date from work-order
 * positions that have an end date. A first query loads positions ending between the window start
 * and the end of today. Their document entries scope a second query over goods receipts, whose
 * latest date per position serves as a fallback closing date. Each position is reduced to its end
 * date and a closed-in-window flag, and the same rows are passed to Compute once per period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.GoodsReceipt;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    /// <summary>
    /// Read-only KPI service for the cockpit. Uses AsNoTracking, executes two
    /// scoped queries and computes the 7/30-day/YTD periods client-side.
    /// No writes.
    /// </summary>
    public partial class CockpitService : ICockpitRepository
    {
        public async Task<KpiPeriodValues> GetKpiValuesAsync(
            CancellationToken cancellationToken)
        {
            DateTime today = DateTime.Today;
            // Tomorrow is an exclusive upper bound, so positions ending at any time today are
            // still included.
            DateTime tomorrow = today.AddDays(1);
            DateTime last7Start = today.AddDays(-7);
            DateTime last30Start = today.AddDays(-30);
            DateTime ytdStart = new DateTime(today.Year, 1, 1);
            // In the first 30 days of a year the 30-day start lies in the previous year and is
            // earlier; after that the year start is earlier.
            DateTime windowStart = last30Start < ytdStart ? last30Start : ytdStart;

            // Scoped candidate fetch: the window start is the earlier of the
            // 30-day start and the start of the year.
            var candidates = await this.beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(p => p.EndDate != null
                         && p.EndDate >= windowStart
                         && p.EndDate < tomorrow)
                .Select(p => new
                {
                    p.DocEntry,
                    p.LineNumber,
                    EndDate = p.EndDate.Value,
                    p.Closed,
                    p.ClosedDate,
                    QuantityMade = p.QuantityMade ?? 0m,
                    QuantityPlanned = p.QuantityPlanned ?? 0m
                })
                .ToListAsync(cancellationToken);

            // These distinct entries limit the receipt query to work orders that have at least one
            // candidate position.
            List<int> docEntries = candidates
                .Select(r => r.DocEntry)
                .Distinct()
                .ToList();

            // Only lines with operation id zero on receipts that are not cancelled and have a
            // document date count; a missing position id becomes zero.
            var receipts = await this.beasContext.GoodsReceiptLines
                .AsNoTracking()
                .Join(
                    this.beasContext.GoodsReceipts.AsNoTracking(),
                    l => l.DocEntry,
                    h => h.DocEntry,
                    (l, h) => new { l, h })
                .Where(x => x.l.WoId != null
                         && docEntries.Contains(x.l.WoId.Value)
                         && x.l.WoOperationId == 0
                         && x.h.Canceled != "Y"
                         && x.h.DocDate != null)
                .Select(x => new
                {
                    WoId = x.l.WoId.Value,
                    WoPosId = x.l.WoPosId ?? 0,
                    DocDate = x.h.DocDate
                })
                .ToListAsync(cancellationToken);

            // Anonymous-type keys compare by value, so the lookup below matches on both the work
            // order and the position.
            var receiptMaxByKey = receipts
                .GroupBy(x => new { x.WoId, x.WoPosId })
                .ToDictionary(g => g.Key, g => g.Max(x => x.DocDate));

            var rows = candidates.Select(r =>
            {
                DateTime? docDate = null;
                // docDate stays null when the position has no qualifying receipt.
                receiptMaxByKey.TryGetValue(new { WoId = r.DocEntry, WoPosId = r.LineNumber }, out docDate);
                // A closed position with neither a closing date nor a receipt date always
                // qualifies, because its end date already passed the window filter.
                bool wasClosedInWindow = r.Closed &&
                                         (r.ClosedDate ?? docDate ?? r.EndDate) >= windowStart;

                return new
                {
                    r.EndDate,
                    WasClosedInWindow = wasClosedInWindow
                };
            }).ToList();

            // Every period uses the same rows, and only the start date differs.
            return new KpiPeriodValues
            {
                Last7Days = this.Compute(rows, last7Start),
                Last30Days = this.Compute(rows, last30Start),
                Ytd = this.Compute(rows, ytdStart)
            };
        }
    }
}
