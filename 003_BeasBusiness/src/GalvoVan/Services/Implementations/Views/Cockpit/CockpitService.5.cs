/*
 * Loads one page of work orders for a grid and the per-resource date counts for a cockpit view,
 * working on views in beasContext read without tracking. GetWorkOrdersOpenAsync filters, sorts and
 * pages work orders, then hands the page to PopulateOperationProgress. That method fetches the
 * routing rows for the documents on the page and attaches a capped progress list to each order.
 * GetResourceDatesAsync reads consumption rows for the given resources and counts negative
 * balances and red and amber dates within a window around today.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.PosDocuments.PosOperation;
using BeasBusiness.Models.Views.PosOperationStateDefinition;
using BeasBusiness.Models.Views.PosOperationStatus;
using BeasBusiness.Models.Views.ResourceConsumption;
using BeasBusiness.Models.Views.WorkOrderRoutingStatus;
using BeasBusiness.Models.Views.WorkOrderStatus;
using BeasBusiness.Others;
using BeasBusiness.Others.Constants;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        /// <summary>
        /// Filtering and sorting go through WorkOrdersGridMap. Only the requested page is projected
        /// and loaded before progress is added.
        /// </summary>
        private async Task<List<CockpitWorkOrderDto>> GetWorkOrdersOpenAsync(GridQuery gridQuery,
            CancellationToken cancellationToken)
        {
            var workOrdersQuery = BuildWorkOrdersBaseQuery();
            workOrdersQuery = workOrdersQuery.BuildFilter(gridQuery.Filter, WorkOrdersGridMap);
            workOrdersQuery = workOrdersQuery.BuildSort(gridQuery.Sort, WorkOrdersGridMap);

            // A fallback order keeps paging stable when the grid sends no sort, since Skip and
            // Take over an unordered query can return rows inconsistently.
            if (gridQuery.Sort == null || gridQuery.Sort.Count == 0)
            {
                workOrdersQuery = workOrdersQuery
                    .OrderBy(p => p.DocEntry)
                    .ThenBy(p => p.LineNumber);
            }

            // Page is 1-based. For example, Page 3 with MaxToShow 20 skips 40 rows; Page 1 skips
            // none.
            var skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;

            var workOrders = await workOrdersQuery
                .Skip(skip)
                .Take(gridQuery.MaxToShow)
                .Select(p => new CockpitWorkOrderDto
                {
                    WoId = p.DocEntry,
                    WoPosId = p.LineNumber,
                    ItemCode = p.ItemCode ?? string.Empty,
                    ItemName = p.ItemName,
                    StartDate = p.StartDate,
                    DeliveryDate = p.DeliveryDate,
                    QuantityPlanned = p.QuantityPlanned ?? 0,
                    QuantityMade = p.QuantityMade ?? 0,
                    UnitOfMeasure = p.UnitOfMeasureCode
                })
                .ToListAsync(cancellationToken);

            // This must run after the list is materialised, because it fills ProductionProgress on
            // the loaded objects.
            await PopulateOperationProgress(cancellationToken, workOrders);

            return workOrders;
        }

        /// <summary>
        /// After this runs, every order in the list has a non-null ProductionProgress. Orders with
        /// no matching routing rows get Total 0 and an empty Results list.
        /// </summary>
        private async Task PopulateOperationProgress(CancellationToken cancellationToken,
            List<CockpitWorkOrderDto> workOrders)
        {
            // An empty page returns early, so no query with an empty Contains list is sent.
            if (workOrders.Count == 0) return;

            // Keys pair the document with its line, because one document can hold several work
            // order positions.
            var woKeys = workOrders.Select(w => (w.WoId, w.WoPosId)).ToHashSet();
            var docEntries = workOrders.Select(w => w.WoId).Distinct().ToList();

            // The database filter uses only DocEntry. Rows for lines of those documents that are
            // not on the page are loaded too and dropped in memory by the woKeys check below.
            var progressRows = await beasContext.WorkOrderRoutingStatus
                .AsNoTracking()
                .Where(r => r.PositionType == "master" && docEntries.Contains(r.DocEntry))
                .OrderBy(r => r.DocEntry)
                .ThenBy(r => r.LineNumber)
                .ThenBy(r => r.LineNumber2)
                .Select(r => new
                {
                    r.DocEntry,
                    r.LineNumber,
                    r.LineNumber2,
                    r.InWork,
                    r.Closed
                })
                .ToListAsync(cancellationToken);

            var progressByOrder = progressRows
                .Where(r => woKeys.Contains((r.DocEntry, r.LineNumber)))
                .GroupBy(r => (r.DocEntry, r.LineNumber))
                .ToDictionary(
                    g => g.Key,
                    g =>
                    {
                        // Total counts all operations of the position, while Details keeps only
                        // the first ten by LineNumber2. A position with 14 operations therefore
                        // reports Total 14 with 10 results.
                        var allDetails = g.OrderBy(x => x.LineNumber2).ToList();
                        // ProgressionId maps InWork and Closed pairs as follows: (2,1) becomes 3,
                        // (1,0) becomes 2, (2,0) becomes 1, and any other pair becomes 0.
                        var details = allDetails
                            .Take(10)
                            .Select(x => new WorkOrderProgressResultDto
                            {
                                WoId = x.DocEntry,
                                WoPosId = x.LineNumber,
                                WoOperationId = x.LineNumber2,
                                ProgressionId = x.InWork == 2 && x.Closed == 1 ? 3
                                    : x.InWork == 1 && x.Closed == 0 ? 2
                                    : x.InWork == 2 && x.Closed == 0 ? 1
                                    : 0
                            })
                            .ToList();

                        return (Total: allDetails.Count, Details: details);
                    });

            foreach (var workOrder in workOrders)
            {
                if (progressByOrder.TryGetValue((workOrder.WoId, workOrder.WoPosId), out var progress))
                {
                    workOrder.ProductionProgress = new WorkOrderProgressDto
                    {
                        Total = progress.Total,
                        Results = progress.Details
                    };
                }
                else
                {
                    // This gives orders without routing rows the same shape as orders with
                    // progress.
                    workOrder.ProductionProgress = new WorkOrderProgressDto
                    {
                        Total = 0,
                        Results = new List<WorkOrderProgressResultDto>()
                    };
                }
            }
        }

        /// <summary>
        /// Returns one result per entry in resources, in the same order. A resource with no
        /// matching rows gets zero counts and a null StartDate.
        /// </summary>
        private async Task<List<ResourceDatesDto>> GetResourceDatesAsync(
            List<ResourceDto> resources,
            int periodDays,
            CancellationToken cancellationToken)
        {
            var resourceCodes = resources.Select(r => r.btrCode).ToList();

            // Rows whose WorkOrderClosed is null are kept along with any value other than 1.
            var rows = await beasContext.ResourceConsumptionSummary
                .AsNoTracking()
                .Where(r =>
                    r.RecordType == "resource"
                    && resourceCodes.Contains(r.ItemCode)
                    && (r.WorkOrderClosed == null || r.WorkOrderClosed != 1))
                .Select(r => new
                {
                    r.ItemCode,
                    r.Date,
                    r.Available,
                    r.Required,
                    r.HasSupply
                })
                .ToListAsync(cancellationToken);

            var byResource = rows
                .GroupBy(r => r.ItemCode)
                .ToDictionary(g => g.Key, g => g.ToList());

            var result = resources.Select(resource =>
            {
                if (!byResource.TryGetValue(resource.btrCode, out var entries) || entries.Count == 0)
                {
                    return new ResourceDatesDto
                    {
                        DocEntry = resource.DocEntry,
                        BtrCode = resource.btrCode,
                        PeriodDays = periodDays,
                        StartDate = null,
                        NegativeBalances = 0,
                        RedDates = 0,
                        AmberDates = 0
                    };
                }

                // StartDate is the earliest dated entry on or before today. It stays null when all
                // dated entries lie in the future.
                var firstDated = entries
                    .Where(e => e.Date != null && e.Date <= DateTime.Today)
                    .OrderBy(e => e.Date)
                    .FirstOrDefault();

                // Entries dated before today are excluded from every count below.
                var datedEntries = entries
                    .Where(e => e.Date != null && e.Date >= DateTime.Today)
                    .ToList();

                // Only entries from today to before today plus periodDays count; a periodDays of 7
                // counts entries with negative Available within the next seven days.
                var negativeBalances = datedEntries
                    .Where(e => e.Date != null && e.Date >= DateTime.Today.AddDays(-periodDays)
                        && e.Date < DateTime.Today.AddDays(periodDays))
                    .Count(e => e.Available < 0);

                var redDates = 0;
                var amberDates = 0;
                // seenKeys holds each (Date, Required) pair already counted. It lets an amber
                // entry be skipped when an entry with the same date and quantity has been counted
                // already.
                var seenKeys = new HashSet<(DateTime, decimal)>();

                foreach (var entry in datedEntries)
                {
                    // The null check also allows Date.Value to be read when building the key.
                    if (entry.Date == null) continue;
                    // Same period as for negative balances; entries from today plus periodDays
                    // on are skipped.
                    if (entry.Date < DateTime.Today.AddDays(-periodDays)) continue;
                    if (entry.Date >= DateTime.Today.AddDays(periodDays)) continue;

                    var key = (entry.Date.Value, entry.Required);

                    // Every entry with no supply adds to redDates, even when its key repeats, and
                    // it marks its key as seen. Other entries add to amberDates only on the first
                    // sighting of their key. The counts follow the order in which the rows arrive,
                    // since no ordering is applied. For example, two entries for today with
                    // Required 5 give red 1 and amber 1 when the supplied entry comes first. When
                    // the unsupplied entry comes first, they give red 1 and amber 0.
                    if (entry.HasSupply == 0)
                    {
                        redDates++;
                        seenKeys.Add(key);
                    }
                    else if (seenKeys.Add(key))
                    {
                        amberDates++;
                    }
                }

                // periodDays is echoed back so the caller knows which window the counts cover.
                return new ResourceDatesDto
                {
                    DocEntry = resource.DocEntry,
                    BtrCode = resource.btrCode,
                    PeriodDays = periodDays,
                    StartDate = firstDated?.Date,
                    NegativeBalances = negativeBalances,
                    RedDates = redDates,
                    AmberDates = amberDates
                };
            }).ToList();

            return result;
        }
    }
}
