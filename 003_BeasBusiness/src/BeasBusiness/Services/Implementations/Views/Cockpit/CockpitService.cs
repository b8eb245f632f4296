/*
 * Serves the production cockpit from the BEAS database context. It answers paged grid requests for
 * resources, work order positions and material requirement lines, and computes status counters,
 * schedule-adherence percentages and weekly throughput. Each grid loader counts rows first and
 * fetches a page only when that count is not zero. ExpressionFilterMap objects turn the grid's
 * JSON column names into entity properties, so filtering, sorting and paging run in SQL. Every
 * method awaits one query before starting the next, and "today" and "now" come from the local
 * clock at each call.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.MaterialRequirementsHeader;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using static BeasBusiness.Others.Utils.Formatters;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        private readonly TenantProvider tenantProvider;
        /// <summary>
        /// Every query here is built on this context. Each query is awaited before the next one
        /// starts, because a DbContext runs only one operation at a time.
        /// </summary>
        private readonly BeasDbContext beasContext;

        // Grid columns by their JSON names, for filtering and sorting the requirement lines and
        // the work order positions.
        private static readonly ExpressionFilterMap<MaterialRequirementsLineDB> MaterialRequirementsGridMap = new ExpressionFilterMap<MaterialRequirementsLineDB>()
            .Text("itemCode", l => l.ItemCode).Text("itemName", l => l.ItemName).Number("balance", l => l.Balance)
            .Text("unitOfMeasure", l => l.Unit).Text("warehouseId", l => l.WhsCode).Text("version", l => l.Version);
        /// <summary>
        /// woId and woPosId map to DocEntry and LineNumber. That pair identifies one position and
        /// is also the key PopulateOperationProgress uses to attach progress rows.
        /// </summary>
        private static readonly ExpressionFilterMap<WorkOrderPositionDB> WorkOrdersGridMap = new ExpressionFilterMap<WorkOrderPositionDB>()
            .Number("woId", p => p.DocEntry).Number("woPosId", p => p.LineNumber).Text("itemCode", p => p.ItemCode).Text("itemName", p => p.ItemName)
            .Date("startDate", p => p.StartDate).Date("deliveryDate", p => p.DeliveryDate).Number("quantityPlanned", p => p.QuantityPlanned)
            .Number("quantityMade", p => p.QuantityMade).Text("unitOfMeasure", p => p.UnitOfMeasureCode);

        public CockpitService(BeasDbContext beasContext, TenantProvider tenantProvider)
        {
            this.beasContext = beasContext;
            this.tenantProvider = tenantProvider;
        }

        /// <summary>
        /// Thin wrapper over GetProductionStatuses, which runs each counter as its own query.
        /// </summary>
        public async Task<ProductionStatusesDto> LoadProductionStatuses(CancellationToken cancellationToken)
        {
            return await GetProductionStatuses(cancellationToken);
        }

        public async Task<BeasResults<ResourceDto>> LoadResources(CancellationToken cancellationToken, GridQuery gridQuery)
        {
            // The count runs first and uses the same grid filter, so an empty result skips the
            // page query entirely.
            int totalCount = await GetResourcesTotalCount(cancellationToken, gridQuery);

            // A client-sent Info object must carry a numeric periodDays property: GetProperty
            // throws when the property is absent, and GetInt32 throws when it is not an integer.
            // Without Info, the period comes from GetResourcePeriodDays.
            int periodDays = gridQuery.Info != null
                ? (gridQuery.Info.Value.GetProperty("periodDays").GetInt32())
                : (await GetResourcePeriodDays(cancellationToken));

            List<ResourceDto> resources = totalCount == 0
                ? new List<ResourceDto>()
                : await GetResourcesPage(cancellationToken, gridQuery, periodDays);

            // periodDays is echoed in HeaderInfo so the client knows which period the Capacity
            // values were multiplied over.
            return new BeasResults<ResourceDto>
            {
                    HeaderInfo = new { periodDays },
                    TotalCount = totalCount,
                    Results = resources,
                    Page = gridQuery.Page,
                    PageSize = gridQuery.MaxToShow
            };
        }

        public async Task<BeasResults<CockpitWorkOrderDto>> LoadWorkOrders(CancellationToken cancellationToken, GridQuery gridQuery)
        {
            // Same count-then-page pattern as LoadResources: a zero count returns an empty list
            // without touching the position rows.
            int totalCount = await GetWorkOrdersTotalCount(cancellationToken, gridQuery);
            List<CockpitWorkOrderDto> workOrders = totalCount == 0
                ? new List<CockpitWorkOrderDto>()
                : await GetWorkOrders(gridQuery, cancellationToken);

            return new BeasResults<CockpitWorkOrderDto>
            {
                    TotalCount = totalCount,
                    Results = workOrders,
                    Page = gridQuery.Page,
                    PageSize = gridQuery.MaxToShow
            };
        }

        public async Task<BeasResults<MaterialRequirementsDto>> LoadMaterialRequirements(CancellationToken cancellationToken, GridQuery gridQuery)
        {
            // Requirements always refer to the latest calculation header, the one with the highest
            // DocEntry.
            MaterialRequirementsHeaderDto? header = await MaterialRequirementsInfo(cancellationToken);

            // With no header at all, CalculationDate is null and the total is 0. A header with
            // zero lines still reports its calculation date, so the client can show when the empty
            // run happened.
            if (header == null || header.Total == 0)
            {
                return new BeasResults<MaterialRequirementsDto>
                {
                    HeaderInfo = new { CalculationDate = header?.CalculationDate },
                    TotalCount = header?.Total ?? 0,
                    Results = new List<MaterialRequirementsDto>(),
                    Page = gridQuery.Page,
                    PageSize = gridQuery.MaxToShow
                };
            }

            int totalCount = header.Total;
            // The unfiltered total is already known from the header, so a second count runs only
            // when the filter is a non-empty JSON array. An empty array, a missing filter or any
            // other JSON kind keeps header.Total.
            if (gridQuery.Filter != null && gridQuery.Filter.Value.ValueKind == JsonValueKind.Array && gridQuery.Filter.Value.GetArrayLength() > 0)
            {
                totalCount = await GetMaterialRequirementsFilteredCount(gridQuery, header.Id);
            }

            List<MaterialRequirementsDto> results = await GetMaterialRequirements(header.Id, gridQuery);

            return new BeasResults<MaterialRequirementsDto>
            {
                    HeaderInfo = new { header.CalculationDate },
                    TotalCount = totalCount,
                    Results = results,
                    Page = gridQuery.Page,
                    PageSize = gridQuery.MaxToShow
            };
        }

        // ==================== KPIs ====================
        public async Task<CockpitKpisDto> LoadCockpitKpis(CancellationToken cancellationToken)
        {
            // The two KPI groups are computed one after the other on the same context, not in
            // parallel.
            var scheduleAdherence = await GetScheduleAdherence(cancellationToken);
            var productionEfficiency = await GetKpiPeriodValuesAsync(cancellationToken);

            return new CockpitKpisDto
            {
                    ScheduleAdherence = scheduleAdherence,
                    ProductionEfficiency = productionEfficiency,
            };
        }

        /// <summary>
        /// Each figure is the share of work orders due in a window that were closed on or before
        /// their delivery date.
        /// </summary>
        private async Task<KpiPeriodValues> GetScheduleAdherence(CancellationToken cancellationToken)
        {
            DateTime today = DateTime.Today;
            DateTime weekStart = GetMonday(today);

            IQueryable<WorkOrderDB> wo = beasContext.WorkOrders.AsNoTracking();

            // The upper bound "to" is exclusive. Every call passes tomorrow, so orders due at any
            // time today are included. The Last7Days window therefore runs from seven days before
            // today through the end of today.
            async Task<decimal> Indicator(DateTime from, DateTime to)
            {
                var qForecast = wo.Where(w => w.DeliveryDate != null && w.DeliveryDate >= from && w.DeliveryDate < to);
                var qDone = wo.Where(w => w.Closed == true && w.ClosedDate != null && w.DeliveryDate != null && w.ClosedDate <= w.DeliveryDate
                    && w.DeliveryDate >= from && w.DeliveryDate < to);

                int forecast = await qForecast.CountAsync(cancellationToken);
                // Returns 0 instead of dividing by zero when nothing was due in the window. The
                // second count is then skipped.
                if (forecast == 0) return 0;

                int done = await qDone.CountAsync(cancellationToken);
                // The cast to decimal comes before the division, so the result keeps its fraction.
                // For example, 6 done out of 8 due gives 6/8*100 = 75; integer division would have
                // produced 0.
                return (decimal)done / forecast * 100;
            }

            return new KpiPeriodValues
            {
                    Last7Days = await Indicator(today.AddDays(-7), today.AddDays(1)),
                    Last30Days = await Indicator(today.AddDays(-30), today.AddDays(1)),
                    Ytd = await Indicator(new DateTime(today.Year, 1, 1), today.AddDays(1)),
            };
        }

        public async Task<ProductionEfficiencyMonthlyDto> LoadProductionEfficiencyMonthly(int months, CancellationToken cancellationToken)
        {
            return await GetProductionEfficiencyMonthlyAsync(months, cancellationToken);
        }

        public async Task<ThroughputWeeklyDto> LoadThroughputWeekly(int weeks, CancellationToken cancellationToken)
        {
            return await GetThroughputWeeklyAsync(weeks, cancellationToken);
        }

        /// <summary>
        /// Counts only the lines of the given header that pass the grid filter, using the same
        /// column map as the requirement grid.
        /// </summary>
        private async Task<int> GetMaterialRequirementsFilteredCount(GridQuery gridQuery, int docEntry)
        {
            IQueryable<MaterialRequirementsLineDB> query = BuildFilter(beasContext.MaterialRequirementsLines.AsNoTracking().Where(l => l.DocEntry == docEntry),
                gridQuery.Filter, MaterialRequirementsGridMap);
            return await query.CountAsync();
        }

        private async Task<ProductionStatusesDto> GetProductionStatuses(CancellationToken cancellationToken)
        {
            DateTime today = DateTime.Today;
            DateTime tomorrow = today.AddDays(1);

            IQueryable<WorkOrderDB> wo = beasContext.WorkOrders.AsNoTracking();

            // Each counter is a separate COUNT query. total counts open orders, newCount counts
            // orders created since midnight, and delayed counts open orders whose delivery date is
            // before today.
            int total = await wo.Where(w => w.Closed == false).CountAsync(cancellationToken);
            int newCount = await wo.Where(w => w.CreateDate != null && w.CreateDate >= today).CountAsync(cancellationToken);
            int delayed = await wo.Where(w => w.Closed == false && w.DeliveryDate != null && w.DeliveryDate < today).CountAsync(cancellationToken);
            // A finished order must have been closed within [today, tomorrow), so an order closed
            // exactly at the next midnight falls into tomorrow.
            int finishedToday = await wo.Where(w => w.Closed == true && w.ClosedDate != null && w.ClosedDate >= today && w.ClosedDate < tomorrow).CountAsync(cancellationToken);

            // An order counts as started if its DocEntry appears in any time receipt or as a
            // BelnrId in any production time entry. Both id lists are loaded in full and merged
            // into a HashSet for fast lookups.
            var receiptDocEntries = await beasContext.WorkOrderTimeReceipts.AsNoTracking()
                .Select(r => r.DocEntry).Distinct().ToListAsync(cancellationToken);
            var productionTimeDocEntries = await beasContext.ProductionTimes.AsNoTracking()
                .Select(l => l.BelnrId).Distinct().ToListAsync(cancellationToken);
            var startedDocEntries = new HashSet<int>(receiptDocEntries.Concat(productionTimeDocEntries));
            // Candidates are open orders whose start date is today or earlier. toStart counts
            // those with no booking of either kind, checked in memory against the started set.
            var pendingDocEntries = await wo.Where(w => w.Closed == false && w.StartDate != null && w.StartDate < tomorrow)
                .Select(w => w.DocEntry).ToListAsync(cancellationToken);
            int toStart = pendingDocEntries.Count(id => !startedDocEntries.Contains(id));

            // Takes the figure from the latest header only. It is 0 both when that header's value
            // is null and when no header exists, since FirstOrDefault of an int yields 0.
            int materialRequirements = await beasContext.MaterialRequirementsHeaders.AsNoTracking()
                .OrderByDescending(h => h.DocEntry)
                .Select(h => h.NumWOWithMaterialRequirements ?? 0)
                .FirstOrDefaultAsync(cancellationToken);

            // Finds the earliest delivery date among the delayed orders. MinAsync over a nullable
            // selector returns null when no order is delayed.
            DateTime? oldestWoDate = await wo.Where(w => w.Closed == false && w.DeliveryDate != null && w.DeliveryDate < today)
                    .MinAsync(w => w.DeliveryDate, cancellationToken);
            // Only the date part is compared. With today on the 10th and the oldest delivery on
            // the 3rd at 14:00, the result is 7 days; with nothing delayed it stays null.
            int? maxDelayDays = oldestWoDate == null ? null : (today - oldestWoDate.Value.Date).Days;

            return new ProductionStatusesDto
            {
                    Total = total,
                    New = newCount,
                    Delayed = delayed,
                    FinishedToday = finishedToday,
                    ToStart = toStart,
                    MaterialRequirements = materialRequirements,
                    MaxDelayDays = maxDelayDays
            };
        }

        public async Task<List<CockpitWorkOrderDto>> GetWorkOrders(GridQuery gridQuery, CancellationToken cancellationToken)
        {
            // Filter → Sort (fallback DocEntry/LineNumber) → Paginação, aplicados no SQL.
            var query = Formatters.BuildFilter(BuildWorkOrdersBaseQuery(), gridQuery.Filter, WorkOrdersGridMap);
            query = Formatters.BuildSort(query, gridQuery.Sort, WorkOrdersGridMap);

            // The default order applies only when the grid sends no sort. It keeps page boundaries
            // stable, because Skip/Take over an unordered query has no fixed row order.
            if (gridQuery.Sort is null or { Count: 0 })
            {
                query = query
                    .OrderBy(p => p.DocEntry)
                    .ThenBy(p => p.LineNumber);
            }

            // Page is one-based: page 3 with MaxToShow 20 skips 40 rows.
            var skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;

            var workOrders = await query
                .Skip(skip)
                .Take(gridQuery.MaxToShow)
                // Select() evita trazer linhas inteiras de WorkOrderPositionDB: EF traduz a
                // projeção para uma query enxuta (SELECT colA, colB, ... ) em vez de SELECT *.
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

            // Progress is filled after the page is materialized. This costs one more query per
            // page, regardless of how many positions the page holds.
            await PopulateOperationProgress(cancellationToken, workOrders);

            return workOrders;
        }

        private async Task PopulateOperationProgress(CancellationToken cancellationToken, List<CockpitWorkOrderDto> workOrders)
        {
            // An empty page needs no routing lookup.
            if (workOrders.Count == 0)
            {
                return;
            }

            // Apenas as OSs retornadas na página atual.
            var woKeys = workOrders.Select(w => (w.WoId, w.WoPosId)).ToHashSet();
            // The SQL filter can only narrow by DocEntry, through an IN list. Routing rows of
            // other positions of the same orders therefore come back too, and are dropped by the
            // exact pair check below.
            var docEntries = workOrders.Select(w => w.WoId).Distinct().ToList();

            var routingStatus = await beasContext.WorkOrderRoutingStatus.AsNoTracking()
                .Where(r => r.PositionType == "master" && docEntries.Contains(r.DocEntry))
                .OrderBy(r => r.DocEntry)
                .ThenBy(r => r.LineNumber)
                .ThenBy(r => r.LineNumber2)
            .Select(r=> new
                {
                    r.DocEntry,
                    r.LineNumber,
                    r.LineNumber2,
                    r.InWork,
                    r.Closed

                }).ToListAsync(cancellationToken);

            // Groups the master routing rows per (DocEntry, LineNumber) pair of the page. Total
            // counts every operation of a position, while Details holds at most its first ten.
            var progressMap = routingStatus
                .Where(r => woKeys.Contains((r.DocEntry, r.LineNumber)))
                .GroupBy(r => (r.DocEntry, r.LineNumber))
                .ToDictionary(
                    g => g.Key,
                    g =>
                    {
                        // LineNumber2 (sequência de operações no roteiro) é o critério
                        // de ordenação: o resultado global e a lista usada para calcular
                        // a fase atual seguem a mesma ordem.
                        var tasks = g.OrderBy(x => x.LineNumber2).ToList();
                        var details = tasks.Take(10)
                            .Select(x => new WorkOrderProgressResultDto
                            {
                                WoId = x.DocEntry,
                                WoPosId = x.LineNumber,
                                WoOperationId = x.LineNumber2,
                                ProgressionId = (x.InWork, x.Closed) switch
                                {
                                    (2, 1) => 3, // finalizado
                                    (1, 0) => 2, // em andamento
                                    (2, 0) => 1, // iniciado
                                    _ => 0    // não iniciado
                                }
                            })
                            .ToList();
                        return (Total: tasks.Count, Details: details);
                    });

            // Every position gets a progress object. Positions without master routing rows get
            // Total 0 and an empty list rather than null.
            foreach (var wo in workOrders)
            {
                if (progressMap.TryGetValue((wo.WoId, wo.WoPosId), out var progress))
                {
                    wo.ProductionProgress = new WorkOrderProgressDto
                    {
                        Total = progress.Total,
                        Results = progress.Details
                    };
                }
                else
                {
                    wo.ProductionProgress = new WorkOrderProgressDto
                    {
                        Total = 0,
                        Results = []
                    };
                }
            }
        }

        /// <summary>
        /// Picks the header with the highest DocEntry. It returns null only when no header exists.
        /// </summary>
        public async Task<MaterialRequirementsHeaderDto?> MaterialRequirementsInfo(CancellationToken cancellationToken)
        {
            var latest = await beasContext.MaterialRequirementsHeaders
                .AsNoTracking()
                .OrderByDescending(h => h.DocEntry)
                .Select(h => new { h.DocEntry, h.CalculationDate })
                .FirstOrDefaultAsync(cancellationToken);

            if (latest == null)
                return null;

            // This total counts all lines of that header, with no grid filter applied.
            int total = await beasContext.MaterialRequirementsLines
                .Where(l => l.DocEntry == latest.DocEntry)
                .CountAsync(cancellationToken);

            return new MaterialRequirementsHeaderDto
            {
                Id = latest.DocEntry,
                CalculationDate = latest.CalculationDate.GetValueOrDefault(),
                Total = total
            };
        }

        /// <summary>
        /// Only an active interruption is reported: status 0 with now inside its range, as in the
        /// grid's status. The inner join on PersonId drops any interruption whose person has no
        /// matching Personnel row, so such an interruption is never reported here.
        /// </summary>
        public async Task<InterruptionStatusInfo> InterruptionStatusInfo(string resourceId, CancellationToken cancellationToken)
        {
            // now is read once, so both range bounds are checked against the same instant. A
            // missing DateFrom or DateTo is replaced by the InterruptionSentinel bounds before the
            // comparison.
            var now = DateTime.Now;
            InterruptionStatusInfo result = await beasContext.Interruptions.AsNoTracking()
                            .Join(
                                beasContext.Personnel,
                                i => i.PersonId,
                                p => p.PersId,
                                (i, p) => new { i, p })
                            .Where(h => h.i.AplatzId == resourceId &&
                                h.i.StatusId == 0 &&
                                (h.i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now &&
                                (h.i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now)
                            .Select(h => new BeasBusiness.Models.Cockpit.InterruptionStatusInfo
                            {
                                Employee = h.p.DisplayName ?? string.Empty,
                                StartDate = h.i.DateFrom ?? default,
                                InterruptionID = h.i.ReasonId ?? string.Empty,
                                InterruptionReason = h.i.ReasonInfo ?? string.Empty
                            })
                            .FirstOrDefaultAsync(cancellationToken);

            // When nothing matches, the caller gets empty strings and a default StartDate instead
            // of null.
            if (result == null)
            {
                result = new BeasBusiness.Models.Cockpit.InterruptionStatusInfo()
                {
                    Employee = string.Empty,
                    StartDate = default,
                    InterruptionID = string.Empty,
                    InterruptionReason = string.Empty
                };
            }

            return result;
        }

    /// <summary>
    /// Joins positions to routing operations on (DocEntry, LineNumber), keeps the operations
    /// planned on this resource, and takes the first one in ascending StartDate order. WOOperation
    /// reads "DocEntry/LineNumber/PosId", for example "120/2/30".
    /// </summary>
    public async Task<WaitingStatusInfo> GetLastWaitingStatusManuallyCreated(string resourceId, CancellationToken cancellationToken)
    {
        var info = await beasContext.WorkOrdersPositions.AsNoTracking()
            .Join(
                beasContext.WorkOrderRoutings,
                pos => new { pos.DocEntry, pos.LineNumber },
                op => new { op.DocEntry, op.LineNumber },
                (pos, op) => new { pos, op }
            )
            .Where(h => h.op.ResourceId == resourceId)
            .OrderBy(h => h.op.StartDate)
            .Select(h => new
            {
                Item = (h.pos.ItemCode ?? string.Empty) + " - " + (h.pos.ItemName ?? string.Empty),
                WOOperation = h.op.DocEntry + "/" + h.op.LineNumber + "/" + h.op.PosId,
                StartDate = h.op.StartDate
            })
            .FirstOrDefaultAsync(cancellationToken);

        // With no matching operation, all three fields are null. The interruption lookup returns
        // empty strings in that case instead.
        return new WaitingStatusInfo
        {
            Item = info?.Item,
            WOOperation = info?.WOOperation,
            StartDate = info?.StartDate
        };
    }
        public async Task<ThroughputWeeklyDto> GetThroughputWeeklyAsync(int weeks, CancellationToken cancellationToken)
        {
            // The range is clamped to 1..104 weeks, so 0 becomes 1 and 200 becomes 104.
            if (weeks < 1) weeks = 1;
            if (weeks > 104) weeks = 104;

            var today = DateTime.Today;
            var tomorrow = today.AddDays(1);

            // Monday start of week containing today
            var dowStart = (int)today.DayOfWeek; // Sun=0..Sat=6
            // Shifts the Sunday-based DayOfWeek so that Monday is 0. A Wednesday (3) gives (3+6)%7
            // = 2 days back; a Sunday (0) gives 6.
            var mondayOffset = (dowStart + 6) % 7;
            var thisWeekMonday = today.AddDays(-mondayOffset);
            // The window includes the current week. With weeks = 4, it starts on this Monday minus
            // 21 days.
            var firstWeekStart = thisWeekMonday.AddDays(-(weeks - 1) * 7);

            // Sums receipt quantities of lines linked to a work order with WoOperationId 0, from
            // non-canceled headers dated between the first Monday and the end of today. The rows
            // are grouped in memory afterwards.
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
                .GroupBy(r => GetMonday(r.DocDate))
                .ToDictionary(g => g.Key, g => g.Sum(r => r.Quantity ?? 0m));

            // Emits one point per week, including weeks without receipts. TryGetValue leaves sum
            // at 0 when a Monday has no entry.
            var result = new List<ThroughputWeekPoint>(weeks);
            for (int i = 0; i < weeks; i++)
            {
                var mondayDate = firstWeekStart.AddDays(i * 7);
                sumByWeekStart.TryGetValue(mondayDate, out var sum);

                // The label uses the ISO week-numbering year, not the calendar year, so a
                // late-December Monday in ISO week 1 is labelled with the following year. The week
                // number is padded to two digits, so week 5 reads W05.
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

        private async Task<List<ResourceDto>> GetResourcesPage(CancellationToken cancellationToken, GridQuery gridQuery, int periodDays)
        {
            // Same base query and filter map as the count; sorted by code unless the grid sends a
            // sort, and the page is one-based.
            var map = BuildResourcesGridMap();
            var query = BuildSort(BuildFilter(BuildResourcesBaseQuery(), gridQuery.Filter, map), gridQuery.Sort, map);
            if (gridQuery.Sort == null || gridQuery.Sort.Count == 0)
                query = query.OrderBy(r => r.Code);
            // now is read once for every resource on the page, so all status checks use the same
            // instant.
            DateTime now = DateTime.Now;
            var rows = await query
                .Skip((gridQuery.Page - 1) * gridQuery.MaxToShow)
                .Take(gridQuery.MaxToShow)
                .Select(r => new
                {
                    r.Code,
                    r.Description,
                    // Daily hours of one unit times the number of machines or persons.
                    DailyHours = (r.CapacityHoursPerDay ?? 0m) * (r.MachinePersonCount ?? 1m),
                    // The same precedence as the status column of the grid map: "I", then "P", else "W".
                    Status = beasContext.Interruptions.Any(i =>
                            i.AplatzId == r.Code &&
                            i.StatusId == 0 &&
                            (i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now &&
                            (i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now)
                        ? "I"
                        : beasContext.WorkOrderTimeReceipts.Any(t => t.ResourceId == r.Code) ? "P" : "W"
                })
                .ToListAsync(cancellationToken);

            // Capacity is the hours the resource offers over the period.
            List<ResourceDto> resources = rows.Select(r => new ResourceDto
            {
                Id = r.Code.TrimEnd(),
                Description = r.Description?.TrimEnd(),
                Status = r.Status,
                Capacity = FormatCapacity(r.DailyHours * periodDays)
            }).ToList();

            // The page and the same period are handed to the LoadWorkOrders overload that takes
            // the resource list.
            await LoadWorkOrders(resources, periodDays, cancellationToken);
            return resources;
        }

        private async Task<ProductionStatusInfo?> GetProductionStatus(CancellationToken cancellationToken, string resourceId)
        {
            // The resource produces on its latest time receipt: who booked it, since when, on which
            // operation (work order/position/operation) and for which item. Null when it has none.
            var receipt = await beasContext.WorkOrderTimeReceipts.AsNoTracking()
                .Where(t => t.ResourceId == resourceId)
                .Join(beasContext.WorkOrdersPositions.AsNoTracking(),
                    t => new { t.DocEntry, t.LineNumber },
                    p => new { p.DocEntry, p.LineNumber },
                    (t, p) => new { t.PersId, t.StartDate, t.DocEntry, t.LineNumber, t.PosId, p.ItemCode, p.ItemName })
                .OrderByDescending(x => x.StartDate)
                .FirstOrDefaultAsync(cancellationToken);
            if (receipt == null)
                return null;

            // The name is looked up separately. The raw PersId is used when there is no Personnel
            // row or its DisplayName is null.
            string? employee = await beasContext.Personnel.AsNoTracking()
                .Where(p => p.PersId == receipt.PersId)
                .Select(p => p.DisplayName)
                .FirstOrDefaultAsync(cancellationToken);

            return new ProductionStatusInfo
            {
                Employee = employee ?? receipt.PersId,
                StartDate = receipt.StartDate ?? default,
                WOOperation = receipt.DocEntry + "/" + receipt.LineNumber + "/" + receipt.PosId,
                Item = (receipt.ItemCode ?? string.Empty) + " - " + (receipt.ItemName ?? string.Empty)
            };
        }

        private async Task<List<WOOperationProgressionInfoResults>> GetInProgressTimeReceipts(CancellationToken cancellationToken, int woId, int woPositionId, int woOperationId)
        {
            // At most three open bookings of the operation, with the booking person's name.
            return await beasContext.WorkOrderTimeReceipts.AsNoTracking()
                .Where(t => t.DocEntry == woId && t.LineNumber == woPositionId && t.PosId == woOperationId)
                .OrderBy(t => t.StartDate).Take(3)
                .Select(t => new WOOperationProgressionInfoResults
                {
                    Employee = beasContext.Personnel.Where(p => p.PersId == t.PersId).Select(p => p.DisplayName).FirstOrDefault() ?? t.PersId,
                    StartDate = t.StartDate,
                    QuantityMade = null,
                    Resource = t.ResourceId
                }).ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Returns midnight of the Monday of the given date's week. A Sunday goes back 6 days, a
        /// Monday stays, and the time of day is dropped.
        /// </summary>
        private static DateTime GetMonday(DateTime date)
        {
            int daysToSubtract = ((int)date.DayOfWeek + 6) % 7;
            return date.Date.AddDays(-daysToSubtract);
        }

        private static int GetIsoWeekNumber(DateTime date)
        {
            int dayOfWeek = (int)date.DayOfWeek;
            if (dayOfWeek == 0) dayOfWeek = 7;
            DateTime thursday = date.AddDays(4 - dayOfWeek);
            return (thursday.DayOfYear - 1) / 7 + 1;
        }

        public async Task<ResourceStatusInfo> LoadResourceStatusInfo(CancellationToken cancellationToken, string statusCode, string resourceId)
        {
            // The codes are the ones GetResourcesPage assigns: "P" for production, "I" for
            // interruption, and any other code is treated as waiting.
            return statusCode switch
            {
                    "P" => await GetProductionStatus(cancellationToken, resourceId),
                    "I" => await InterruptionStatusInfo(resourceId, cancellationToken),
                    _ => await GetLastWaitingStatusManuallyCreated(resourceId, cancellationToken)
            };
        }

        public async Task<WOOperationProgressionInfoDto> LoadWOOperationProgressionInfo(CancellationToken cancellationToken, int progressionId, int woId, int woPosId, int woOperationId)
        {
            int totalResults;
            List<WOOperationProgressionInfoResults> results;

            // Progression 0 needs no query and returns an empty result.
            if (progressionId == 0)
            {
                totalResults = 0;
                results = new List<WOOperationProgressionInfoResults>();
            }
            else if (progressionId == 1 || progressionId == 3)
            {
                // Progressions 1 and 3 read completed bookings. Total comes from its own count
                // query, separate from the list.
                totalResults = await GetCompletedTimeReceiptsCount(cancellationToken, woId, woPosId, woOperationId);
                results = await GetCompletedTimeReceipts(cancellationToken, woId, woPosId, woOperationId);
            }
            else
            {
                // Every other value, including 2, reads in-progress bookings. The list holds at
                // most three of them, while Total comes from a separate count and can therefore be
                // larger.
                totalResults = await GetInProgressTimeReceiptsCount(cancellationToken, woId, woPosId, woOperationId);
                results = await GetInProgressTimeReceipts(cancellationToken, woId, woPosId, woOperationId);
            }

            return new WOOperationProgressionInfoDto { Total = totalResults, Results = results };
        }
    }
}
