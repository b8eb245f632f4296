using BeasBusiness.Models;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.GoodsReceipt;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System.Globalization;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        public async Task<ThroughputWeeklyDto> GetThroughputWeeklyAsync(int weeks, CancellationToken cancellationToken)
        {
            // Out-of-range counts are clamped to 1..104 rather than rejected.
            if (weeks < 1) weeks = 1;
            if (weeks > 104) weeks = 104;

            var today = DateTime.Today;
            // Exclusive upper bound, so receipts dated today with a time part still count.
            var tomorrow = today.AddDays(1);

            // Monday start of week containing today
            var dowStart = (int)today.DayOfWeek; // Sun=0..Sat=6
            // Shifts Sunday-based numbering so Monday is 0 and Sunday is 6; on a Wednesday (3) the
            // offset is 2.
            var mondayOffset = (dowStart + 6) % 7;
            var thisWeekMonday = today.AddDays(-mondayOffset);
            // The window covers exactly weeks Mondays ending with this one; for 4 weeks it starts
            // 21 days earlier.
            var firstWeekStart = thisWeekMonday.AddDays(-(weeks - 1) * 7);

            var rows = await (from l in beasContext.GoodsReceiptLines.AsNoTracking()
                              join h in beasContext.GoodsReceipts.AsNoTracking() on l.DocEntry equals h.DocEntry
                              where l.WoId != null
                                 && l.WoOperationId == 0
                                 && h.Canceled != "Y"
                                 && h.DocDate != null
                                 && h.DocDate >= firstWeekStart
                                 && h.DocDate < tomorrow
                              select new { DocDate = h.DocDate!.Value, Quantity = l.Quantity })
                .ToListAsync(cancellationToken);

            // Group by ISO Monday date (date alone — week boundaries already established)
            var sumByWeekStart = rows
                .GroupBy(r => GetMondayOf(r.DocDate))
                .ToDictionary(g => g.Key, g => g.Sum(r => r.Quantity ?? 0m));

            var result = new List<ThroughputWeekPoint>(weeks);
            for (int i = 0; i < weeks; i++)
            {
                var mondayDate = firstWeekStart.AddDays(i * 7);
                // Weeks without receipts leave sum at 0, giving a zero-filled series.
                sumByWeekStart.TryGetValue(mondayDate, out var sum);

                // Uses the ISO year, not the calendar year, since a late-December Monday can fall
                // in week 1 of the next year.
                var year = ISOWeek.GetYear(mondayDate);
                var week = ISOWeek.GetWeekOfYear(mondayDate);
                result.Add(new ThroughputWeekPoint
                {
                    Week = $"{year:D4}-W{week:D2}",
                    Units = sum
                });
            }

            return new ThroughputWeeklyDto { Weeks = result };
        }

        public async Task<WaitingStatusInfo> GetWaitingStatusAsync(string resourceId, CancellationToken cancellationToken)
        {
            // The cross join with AutomatedPlannerStatus yields no rows when that table is empty,
            // leaving all four state fields null; the left join keeps a row whose state has no
            // name.
            var state = await (from pr in beasContext.PlannedResources.AsNoTracking()
                               where pr.ResourceId == resourceId
                               join ps in beasContext.PlanningStates.AsNoTracking() on pr.State equals ps.Id into psj
                               from ps in psj.DefaultIfEmpty()
                               join aw in beasContext.AutomatedPlannerStatus.AsNoTracking() on 1 equals 1
                               orderby pr.CreateAt descending
                               select new
                               {
                                   pr.State,
                                   StateName = ps != null ? ps.Name : null,
                                   aw.ExecutingAt,
                                   aw.Status
                               })
                .FirstOrDefaultAsync(cancellationToken);

            // Only waiting, scheduled or in-progress orders count, newest by date; none found
            // leaves both work order fields null.
            var latestWo = await (from w in beasContext.WorkOrders.AsNoTracking()
                                  where w.ResourceId == resourceId
                                     && (w.WoStatus == (int)EWorkOrderStatus.Waiting
                                      || w.WoStatus == (int)EWorkOrderStatus.Scheduled
                                      || w.WoStatus == (int)EWorkOrderStatus.InProgress)
                                  orderby w.WoDate descending
                                  select new { w.WoStatusName, w.WoDate })
                .FirstOrDefaultAsync(cancellationToken);

            return new WaitingStatusInfo
            {
                State = state?.State,
                StateName = state?.StateName,
                ExecutingAt = state?.ExecutingAt,
                Status = state?.Status,
                LatestWorkOrderStatus = latestWo?.WoStatusName,
                LatestWorkOrderDate = latestWo?.WoDate
            };
        }
    }
}
