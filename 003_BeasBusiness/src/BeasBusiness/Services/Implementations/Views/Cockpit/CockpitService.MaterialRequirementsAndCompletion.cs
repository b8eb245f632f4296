/*
 * Reads the material requirement lines of one document as a filtered, sorted and paged grid, and
 * computes a work-order completion ratio for three trailing periods. Both methods query
 * beasContext without change tracking. The KPI method loads qualifying closed positions once, over
 * the widest window needed. The local Sum function then computes each period's ratio in memory
 * from those same rows.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        public async Task<List<MaterialRequirementsDto>> GetMaterialRequirements(int docEntry, GridQuery gridQuery)
        {
            // Rows are limited to the requested document before the grid's filter and sort are
            // applied.
            IQueryable<Models.MaterialRequirementsHeader.MaterialRequirementsLineDB> query = beasContext.MaterialRequirementsLines
                .AsNoTracking()
                .Where(l => l.DocEntry == docEntry);

            query = Formatters.BuildFilter(query, gridQuery.Filter, MaterialRequirementsGridMap);
            query = Formatters.BuildSort(query, gridQuery.Sort, MaterialRequirementsGridMap);

            // When the grid supplies no sort, ordering falls back to DocEntry then LineNum, so
            // Skip and Take page through a stable order.
            if (gridQuery.Sort == null || gridQuery.Sort.Count == 0)
            {
                query = query.OrderBy(l => l.DocEntry).ThenBy(l => l.LineNum);
            }

            // Page is 1-based: with Page 3 and MaxToShow 20, skip is 40 and rows 41 to 60 are
            // returned.
            int skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;
            IQueryable<Models.MaterialRequirementsHeader.MaterialRequirementsLineDB> page = query
                .Skip(skip)
                .Take(gridQuery.MaxToShow);

            // Null ItemCode becomes an empty string and null Balance becomes 0, so the DTO never
            // carries nulls for these two fields.
            return await page
                .Select(l => new MaterialRequirementsDto
                {
                    ItemCode = l.ItemCode ?? string.Empty,
                    ItemName = l.ItemName,
                    Balance = l.Balance ?? 0m,
                    UnitOfMeasure = l.Unit,
                    WarehouseId = l.WhsCode,
                    Version = l.Version
                })
                .ToListAsync();
        }

        public async Task<KpiPeriodValues> GetWorkOrderCompletionKpi(CancellationToken cancellationToken = default)
        {
            DateTime today = DateTime.Today;
            DateTime tomorrow = today.AddDays(1);
            DateTime last7Start = today.AddDays(-7);
            DateTime last30Start = today.AddDays(-30);
            DateTime ytdStart = new DateTime(today.Year, 1, 1);
            // The earlier of the two starts covers every period; on 10 January last30Start (11
            // December) is earlier, while in March ytdStart (1 January) is.
            DateTime windowStart = last30Start < ytdStart ? last30Start : ytdStart;

            // Only closed positions that ended between windowStart and the end of today, with
            // positive work time and quantities, are loaded. Each row keeps planned time times
            // produced quantity and work time times warehouse-unit quantity.
            var rows = await beasContext.WorkOrderPositionsView
                .AsNoTracking()
                .Where(v =>
                    v.PositionClosed == 1
                    && v.EndDate != null
                    && v.EndDate >= windowStart
                    && v.EndDate < tomorrow
                    && v.WorkTime > 0
                    && v.QuantityProduced > 0
                    && v.QuantityWhsUnit > 0)
                .Select(v => new
                {
                    EndDate = v.EndDate!.Value,
                    Numerator = (v.PlannedTime ?? 0m) * (v.QuantityProduced ?? 0m),
                    Denominator = (v.WorkTime ?? 0m) * (v.QuantityWhsUnit ?? 0m)
                })
                .ToListAsync(cancellationToken);

            return new KpiPeriodValues
            {
                Last7Days = Sum(last7Start),
                Last30Days = Sum(last30Start),
                Ytd = Sum(ytdStart)
            };

            // Returns a ratio of sums, not an average of ratios; rows (8, 10) and (2, 10) give 10
            // / 20 = 0.5, and a zero denominator gives 0.
            decimal Sum(DateTime from)
            {
                var periodRows = rows.Where(row => row.EndDate >= from).ToList();
                decimal denominator = periodRows.Sum(row => row.Denominator);
                return denominator == 0 ? 0m : periodRows.Sum(row => row.Numerator) / denominator;
            }
        }
    }
}
