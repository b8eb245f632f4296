/*
 * Serves item-level inventory screens with MRP detail rows, a sum of open work-order quantity, and
 * production order summaries. Both list methods build a base query from a helper, apply the
 * optional grid filter and sort through Formatters with a column map, add a default order when no
 * sort is given, page the rows, then project them to DTOs with null quantities turned into 0. Only
 * the MRP method catches errors: it logs them and returns an empty list, while the other two
 * methods let exceptions reach the caller.
 */
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory
{
    /// <summary>
    /// Inventory history and related queries for items.
    /// </summary>
    public partial class InventoryHistoryService : IInventoryHistoryRepository
    {
        /// <summary>
        /// Returns the MRP details for a given item code and MRP id.
        /// Grid query for filtering, sorting, and pagination.
        /// </summary>
        public async Task<List<MrpDetailDto>> GetMrpDetailsForItemCodeAsync(
         string itemCode, int mrpId, GridQuery? gridQuery = null, CancellationToken cancellationToken = default)
        {
            try
            {
                var baseQuery = BuildMrpDetailsQuery(itemCode, mrpId);

                // Filtering and sorting happen only when a grid query is passed; without one the
                // base query flows through unchanged.
                var filteredQuery = gridQuery == null ? baseQuery : Formatters.BuildFilter(baseQuery, gridQuery.Filter, MrpDetailsMap);
                var sortedQuery = gridQuery == null ? filteredQuery : Formatters.BuildSort(filteredQuery, gridQuery.Sort, MrpDetailsMap);

                // With no sort columns, rows are ordered by Position so Skip/Take pages come out
                // in a fixed order.
                if (gridQuery?.Sort == null || gridQuery.Sort.Count == 0)
                    sortedQuery = sortedQuery.OrderBy(x => x.Position);

                // Example: Page 3 with MaxToShow 20 gives skip 40 and take 20. With no grid query,
                // take is null and every row is returned.
                var skip = gridQuery == null ? 0 : (gridQuery.Page - 1) * gridQuery.MaxToShow;
                var take = gridQuery?.MaxToShow;
                var pagedRows = take == null ? sortedQuery : sortedQuery.Skip(skip).Take(take.Value);

                // The projection is translated into the database query, and null quantities become
                // 0 so the DTO never carries nulls.
                var result = await pagedRows.Select(x => new MrpDetailDto
                {
                    Art = x.Art,
                    TableRef = x.TableRef,
                    Name = x.Name,
                    Info = x.Info,
                    OnHand = x.OnHand ?? 0,
                    Inflow = x.Inflow ?? 0,
                    Outflow = x.Outflow ?? 0,
                    Balance = x.Balance ?? 0,
                    Date = x.Date

                }).ToListAsync(cancellationToken);

                return result;
            }
            catch (Exception ex)
            {
                // The caller gets an empty list, so a failure looks the same as an item with no
                // MRP rows.
                logger.LogError(ex, "Error loading MRP details for item {ItemCode} MRP {MrpId}", itemCode, mrpId);
                return new List<MrpDetailDto>();
            }
        }

        /// <summary>
        /// Returns the available quantity of an item based on its open work order positions.
        /// </summary>
        public async Task<decimal> GetAvailableForItemCodeAsync(
         string itemCode, CancellationToken cancellationToken = default)
        {
            // For each open position, consumption is divided by the conversion factor, with null
            // or 0 treated as 1, then manual finished and made quantities are subtracted. Example:
            // consumption 100, factor 4, manual 5, made 10 gives 25 - 5 - 10 = 10.
            var available = await beasContext.WorkOrdersPositions.AsNoTracking()
                .Where(p => p.ItemCode == itemCode && p.Closed == false)
                .Select(
                p =>
                (
                    (
                        (p.QuantityConsumption ?? 0) / ((p.UnitConversionFactor ?? 0) == 0 ? 1 : p.UnitConversionFactor ?? 1))
                - (p.ManualFinishedQty ?? 0) - (p.QuantityMade ?? 0)))
                .SumAsync(cancellationToken);
            return available;
        }

        /// <summary>
        /// Returns the production order summaries for a given item code.
        /// Grid query for filtering, sorting, and pagination.
        /// </summary>
        public async Task<List<ProductionOrderSummaryDto>> GetProductionOrdersReferenceAsync(string itemCode,
         GridQuery? gridQuery = null,
         CancellationToken cancellationToken = default)
        {
            // There is no try/catch here, so query errors propagate.
            var baseQuery = BuildProductionOrdersQuery(itemCode);

            var filteredQuery = gridQuery == null ? baseQuery : Formatters.BuildFilter(baseQuery, gridQuery.Filter, ProductionOrdersMap);
            var sortedQuery = gridQuery == null ? filteredQuery : Formatters.BuildSort(filteredQuery, gridQuery.Sort, ProductionOrdersMap);

            // Without a sort, the latest due dates come first.
            if (gridQuery?.Sort == null || gridQuery.Sort.Count == 0)
                sortedQuery = sortedQuery.OrderByDescending(x => x.DueDate);

            var skip = gridQuery == null ? 0 : (gridQuery.Page - 1) * gridQuery.MaxToShow;
            var take = gridQuery?.MaxToShow;
            var pagedRows = take == null ? sortedQuery : sortedQuery.Skip(skip).Take(take.Value);

            // Null planned and produced quantities are returned as 0.
            var result = await pagedRows.Select(x => new ProductionOrderSummaryDto
            {
                WoId = x.WoId,
                WoPosId = x.WoPosId,
                PosId = x.PosId,
                Source = x.Source,
                Status = x.Status,
                PlannedQty = x.PlannedQty ?? 0,
                ProducedQty = x.ProducedQty ?? 0,
                DueDate = x.DueDate,
            }).ToListAsync(cancellationToken);

            return result;
        }
    }
}
