/*
 * Loads the grid pages and totals for one item's inventory history: its MRP detail rows, its
 * production order summaries, and the quantity still to produce on its open work order positions.
 * Each page method takes a base query from a builder and applies the grid filter, then the grid
 * sort, through Formatters with a column map. It falls back to a fixed order when no sort is
 * given, takes one page, and maps rows to DTOs with null quantities set to 0.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Utils;
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Views;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory
{
    public partial class InventoryHistoryService : IInventoryHistoryRepository
    {
        private async Task<List<MrpDetailDto>> GetMrpDetailsPage(
            string itemCode, int mrpId, GridQuery gridQuery, CancellationToken cancellationToken)
        {
            try
            {
                var query = BuildMrpDetailsQuery(itemCode, mrpId);
                var filtered = Formatters.BuildSort(
                    Formatters.BuildFilter(query, gridQuery.Filter, MrpDetailsMap), gridQuery.Sort, MrpDetailsMap);

                // With no grid sort, rows are ordered by Position ascending, so pages come in a
                // fixed order.
                if (gridQuery.Sort == null || gridQuery.Sort.Count == 0)
                    filtered = filtered.OrderBy(x => x.Position);

                // Page numbers start at 1. For example, page 3 with MaxToShow 20 skips 40 rows and
                // returns rows 41 to 60.
                int skipNum = (gridQuery.Page - 1) * gridQuery.MaxToShow;
                return await filtered
                    .Skip(skipNum)
                    .Take(gridQuery.MaxToShow)
                    .Select(x => new MrpDetailDto
                    {
                        Art       = x.Art,
                        TableRef  = x.TableRef,
                        Name      = x.Name,
                        Info      = x.Info,
                        OnHand    = x.OnHand    ?? 0,
                        Inflow    = x.Inflow    ?? 0,
                        Outflow   = x.Outflow   ?? 0,
                        Balance   = x.Balance   ?? 0,
                        Date      = x.Date
                    })
                    .ToListAsync(cancellationToken);
            }
            catch (Exception err)
            {
                // Any exception, including cancellation, is logged and turned into an empty page,
                // so the caller gets no rows instead of an exception.
                logger.LogError(err, "Error loading MRP details for item {ItemCode} MRP {MrpId}", itemCode, mrpId);
                return new List<MrpDetailDto>();
            }
        }

        /// <summary>
        /// For each open position of the item, divides its consumption by the conversion factor,
        /// treating a missing or zero factor as 1. It then subtracts the manually finished and made
        /// quantities, with nulls counted as 0, and sums the results. For example, consumption 100,
        /// factor 4, manual 5 and made 10 give 100/4−5−10 = 10.
        /// </summary>
        private async Task<decimal> ComputeProducedQtyAsync(string itemCode, CancellationToken cancellationToken)
        {
            return await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(p => p.ItemCode == itemCode && p.Closed == false)
                .Select(p =>
                    (p.QuantityConsumption ?? 0)
                    / ((p.UnitConversionFactor ?? 0) == 0 ? 1 : (p.UnitConversionFactor ?? 1))
                    - (p.ManualFinishedQty ?? 0)
                    - (p.QuantityMade ?? 0))
                .SumAsync(cancellationToken);
        }

        /// <summary>
        /// Unlike the MRP page, this method does not catch exceptions, so query failures reach the
        /// caller.
        /// </summary>
        private async Task<List<ProductionOrderSummaryDto>> GetProductionOrdersPage(
            string itemCode, GridQuery gridQuery, CancellationToken cancellationToken)
        {
            var query = BuildProductionOrdersQuery(itemCode);
            var filtered = Formatters.BuildSort(
                Formatters.BuildFilter(query, gridQuery.Filter, ProductionOrdersMap), gridQuery.Sort, ProductionOrdersMap);

            // With no grid sort, orders are listed latest due date first.
            if (gridQuery.Sort == null || gridQuery.Sort.Count == 0)
                filtered = filtered.OrderByDescending(x => x.DueDate);

            int skipNum = (gridQuery.Page - 1) * gridQuery.MaxToShow;
            return await filtered
                .Skip(skipNum)
                .Take(gridQuery.MaxToShow)
                .Select(x => new ProductionOrderSummaryDto
                {
                    WoId        = x.WoId,
                    WoPosId     = x.WoPosId,
                    PosId       = x.PosId,
                    Source      = x.Source,
                    Status      = x.Status,
                    PlannedQty  = x.PlannedQty  ?? 0,
                    ProducedQty = x.ProducedQty ?? 0,
                    DueDate     = x.DueDate
                })
                .ToListAsync(cancellationToken);
        }
    }
}
