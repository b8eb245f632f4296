using BeasBusiness.Data;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.MaterialRequirementsHeader;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Text.Json;
using static BeasBusiness.Others.Utils.Formatters;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        private readonly TenantProvider tenantProvider;
        private readonly BeasDbContext beasContext;

        private static readonly ExpressionFilterMap<MaterialRequirementsLineDB> MaterialRequirementsGridMap;
        private static readonly ExpressionFilterMap<WorkOrderPositionDB> WorkOrdersGridMap;

        public CockpitService(BeasDbContext beasContext, TenantProvider tenantProvider)
        {
            this.beasContext = beasContext;
            this.tenantProvider = tenantProvider;
        }

        public async Task<ProductionStatusesDto> LoadProductionStatuses(CancellationToken cancellationToken)
        {
            return await GetProductionStatuses(cancellationToken);
        }

        public async Task<BeasResults<ResourceDto>> LoadResources(CancellationToken cancellationToken, GridQuery gridQuery)
        {
            int totalCount = await GetResourcesTotalCount(cancellationToken, gridQuery);

            // When Info is given it must contain a numeric "periodDays" property: GetProperty
            // throws if it is missing, and GetInt32 throws if it is not a number. The value used
            // is echoed back in HeaderInfo.
            int periodDays = gridQuery.Info != null
                ? (gridQuery.Info.Value.GetProperty("periodDays").GetInt32())
                : (await GetResourcePeriodDays(cancellationToken));

            // The page query is skipped when the count is zero.
            List<ResourceDto> resources = totalCount == 0
                ? new List<ResourceDto>()
                : await GetResourcesPage(cancellationToken, gridQuery, periodDays);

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
            int totalCount = await GetWorkOrdersTotalCount(cancellationToken, gridQuery);
            List<CockpitWorkOrderDto> workOrders = totalCount == 0
                ? new List<CockpitWorkOrderDto>()
                : await GetWorkOrdersPage(cancellationToken, gridQuery);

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
            MaterialRequirementsHeaderDto? header = await GetMaterialRequirementsHeader(cancellationToken);

            // Without a header, or with a zero total, an empty page is returned and no line query
            // is run. CalculationDate is null when there is no header.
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
            // The header's total is used unless the filter is a non-empty JSON array; only then
            // are the lines recounted.
            if (gridQuery.Filter != null && gridQuery.Filter.Value.ValueKind == JsonValueKind.Array && gridQuery.Filter.Value.GetArrayLength() > 0)
            {
                totalCount = await GetMaterialRequirementsFilteredCount(gridQuery, header.Id);
            }

            List<MaterialRequirementsDto> results = await GetMaterialRequirementsPage(gridQuery, header.Id);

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
            // The KPIs are awaited one after another because a DbContext allows only one operation
            // at a time.
            var scheduleAdherence = await GetScheduleAdherence(cancellationToken);
            var productionEfficiency = await GetProductionEfficiency(cancellationToken);

            return new CockpitKpisDto
            {
                    ScheduleAdherence = scheduleAdherence,
                    ProductionEfficiency = productionEfficiency,
            };
        }

        private async Task<KpiPeriodValues> GetScheduleAdherence(CancellationToken cancellationToken)
        {
            DateTime today = DateTime.Today;
            DateTime weekStart = GetMonday(today);

            IQueryable<WorkOrderDB> wo = beasContext.WorkOrders.AsNoTracking();

            async Task<decimal> Indicator(DateTime from, DateTime to)
            {
                var qForecast = wo.Where(w => w.DeliveryDate != null && w.DeliveryDate >= from && w.DeliveryDate < to);
                // An order counts as on time when it is closed with a close date no later than its
                // delivery date. It is bucketed by delivery date, just like the forecast.
                var qDone = wo.Where(w => w.Closed == true && w.ClosedDate != null && w.DeliveryDate != null && w.ClosedDate <= w.DeliveryDate
                    && w.DeliveryDate >= from && w.DeliveryDate < to);

                int forecast = await qForecast.CountAsync(cancellationToken);
                // When nothing is due in the period, the result is 0 rather than 100, which also
                // avoids dividing by zero.
                if (forecast == 0) return 0;

                int done = await qDone.CountAsync(cancellationToken);
                // The cast to decimal before the division prevents integer division. For example,
                // 3 on time out of 4 due gives 75.
                return (decimal)done / forecast * 100;
            }

            return new KpiPeriodValues
            {
                    Day = await Indicator(today, today.AddDays(1)),
                    Week = await Indicator(weekStart, weekStart.AddDays(7)),
                    Month = await Indicator(new DateTime(today.Year, today.Month, 1), new DateTime(today.Year, today.Month, 1).AddMonths(1)),
                    Quarter = await Indicator(new DateTime(today.Year, ((today.Month - 1) / 3) * 3 + 1, 1), new DateTime(today.Year, ((today.Month - 1) / 3) * 3 + 1, 1).AddMonths(3)),
                    Year = await Indicator(new DateTime(today.Year, 1, 1), new DateTime(today.Year + 1, 1, 1)),
            };
        }

        private async Task<KpiPeriodValues> GetProductionEfficiency(CancellationToken cancellationToken)
        {
            DateTime today = DateTime.Today;
            DateTime weekStart = GetMonday(today);

            async Task<decimal> Indicator(DateTime from, DateTime to)
            {
                // Only receipts that both start and end inside [from, to) are counted, so a
                // receipt crossing a period boundary is counted in neither period.
                decimal worked = (await beasContext.WorkOrderTimeReceipts.AsNoTracking()
                        .Where(r => r.IniTime != null && r.IniTime >= from && r.IniTime < to
                            && r.EndTime != null && r.EndTime >= from && r.EndTime < to)
                        .Select(r => (decimal?)((r.EndTimestamp - r.IniTimestamp) / 60.0))
                        .SumAsync(cancellationToken)) ?? 0;

                decimal assigned = (await beasContext.WorkOrderTimeReceipts.AsNoTracking()
                        .Where(r => r.IniTime != null && r.IniTime >= from && r.IniTime < to
                            && r.EndTime != null && r.EndTime >= from && r.EndTime < to)
                        .Select(r => (decimal?)((double?)r.Teoricos ?? 0.0))
                        .SumAsync(cancellationToken)) ?? 0;

                // A period with no assigned time gives 0. For example, 90 worked against 120
                // assigned gives 75.
                return assigned > 0 ? worked / assigned * 100 : 0;
            }

            return new KpiPeriodValues
            {
                    Day = await Indicator(today, today.AddDays(1)),
                    Week = await Indicator(weekStart, weekStart.AddDays(7)),
                    Month = await Indicator(new DateTime(today.Year, today.Month, 1), new DateTime(today.Year, today.Month, 1).AddMonths(1)),
                    Quarter = await Indicator(new DateTime(today.Year, ((today.Month - 1) / 3) * 3 + 1, 1), new DateTime(today.Year, ((today.Month - 1) / 3) * 3 + 1, 1).AddMonths(3)),
                    Year = await Indicator(new DateTime(today.Year, 1, 1), new DateTime(today.Year + 1, 1, 1)),
            };
        }

        public async Task<ProductionEfficiencyMonthlyDto> LoadProductionEfficiencyMonthly(int months, CancellationToken cancellationToken)
        {
            return await GetProductionEfficiencyMonthly(months, cancellationToken);
        }

        public async Task<ThroughputWeeklyDto> LoadThroughputWeekly(int weeks, CancellationToken cancellationToken)
        {
            return await GetThroughputWeekly(weeks, cancellationToken);
        }

        private async Task<ProductionEfficiencyMonthlyDto> GetProductionEfficiencyMonthly(int months, CancellationToken cancellationToken)
        {
            // Takes rows from the first day of the previous month onward, newest first, and only
            // those whose order reference is null or "0".
            DateTime fromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
            List<MonthPerformanceClosureDB> rows = await beasContext.MonthPerformanceClosures.AsNoTracking()
                .Where(r => r.Period >= fromDate.Date && (r.ParsedOrderReference == null || r.ParsedOrderReference == "0"))
                .OrderByDescending(r => r.Period)
                .ToListAsync(cancellationToken);
            return new ProductionEfficiencyMonthlyDto
            {
                    Labels = rows.Select(r => r.Period.ToString("MMM yyyy")).ToList(),
                    Values = rows.Select(r => r.PerformancePercent ?? 0).ToList()
            };
        }

        private async Task<ThroughputWeeklyDto> GetThroughputWeekly(int weeks, CancellationToken cancellationToken)
        {
            WeeklyDataResult data = await GetPreviousWeeklyDataByStatus("C", cancellationToken, weeks);
            return new ThroughputWeeklyDto
            {
                    Labels = data.Labels,
                    Values = data.Values
            };
        }

        // ==================== MATERIAL REQUIREMENTS ====================
        private async Task<MaterialRequirementsHeaderDto?> GetMaterialRequirementsHeader(CancellationToken cancellationToken)
        {
            // The header with the highest DocEntry is treated as the latest calculation.
            var header = await beasContext.MaterialRequirementsHeaders.AsNoTracking()
                    .OrderByDescending(h => h.DocEntry)
                    .Select(h => new MaterialRequirementsHeaderDto
                    {
                            Id = h.DocEntry,
                            CalculationDate = h.LastCalculationDate!.Value,
                            Total = h.NumWOWithMaterialRequirements ?? 0
                    })
                    .FirstOrDefaultAsync(cancellationToken);

            if (header != null)
            {
                // ProductionAtRisk adds up the per-line on-hand/needed percentages of that
                // header's lines whose route delivery date is today or later.
                header.ProductionAtRisk = (await beasContext.MaterialRequirementsLines.AsNoTracking()
                        .Where(l => l.BlnrDocEntry == header.Id && l.RouteDeliveryDate >= DateTime.Today)
                        .SumAsync(l => (decimal?)(l.OnHandQty / l.NeededQty * 100), cancellationToken));
            }

            return header;
        }

        private async Task<int> GetMaterialRequirementsFilteredCount(GridQuery gridQuery, int docEntry)
        {
            IQueryable<MaterialRequirementsLineDB> query = BuildFilter(beasContext.MaterialRequirementsLines.AsNoTracking().Where(l => l.DocEntry == docEntry),
                gridQuery.Filter, MaterialRequirementsGridMap);
            return await query.CountAsync();
        }

        private async Task<List<MaterialRequirementsDto>> GetMaterialRequirementsPage(GridQuery gridQuery, int docEntry)
        {
            IQueryable<MaterialRequirementsLineDB> query = BuildFilter(beasContext.MaterialRequirementsLines.AsNoTracking().Where(l => l.DocEntry == docEntry),
                gridQuery.Filter, MaterialRequirementsGridMap);

            query = ApplySorting(query, gridQuery.Sort, MaterialRequirementsGridMap)
                ?? query.OrderBy(l => l.ItemCode).ThenBy(l => l.RequiredDate);

            // Page is zero-based. For example, page 2 with MaxToShow 25 skips 50 rows.
            return await query
                    .Skip(gridQuery.Page * gridQuery.MaxToShow)
                    .Take(gridQuery.MaxToShow)
                    .Select(l => new MaterialRequirementsDto
                    {
                            Id = l.Id,
                            DocEntry = l.DocEntry,
                            ItemCode = l.ItemCode,
                            ItemName = l.ItemName,
                            RequiredDate = l.RequiredDate,
                            Blnr_DocEntry = l.BlnrDocEntry,
                            Blnr_DocNum = l.BlnrDocNum,
                            SalesOrder_DocEntry = l.SalesOrderDocEntry,
                            SalesOrder_DocNum = l.SalesOrderDocNum,
                            SalesOrder_ItemCode = l.SalesOrderItemCode,
                            SalesOrder_ItemName = l.SalesOrderItemName,
                            SalesOrder_Quantity = l.SalesOrderQuantity,
                            SalesOrder_Unit = l.SalesOrderUnit,
                            SalesOrder_DeliveryDate = l.SalesOrderDeliveryDate,
                            StartDate = l.StartDate,
                            Operator_Code = l.OperatorCode,
                            Operator_Name = l.OperatorName,
                            Route_Code = l.RouteCode,
                            Route_Description = l.RouteDescription,
                            RouteDelivery_Date = l.RouteDeliveryDate,
                            WarehouseCode = l.WarehouseCode,
                            OnHandQty = l.OnHandQty!.Value,
                            NeededQty = l.NeededQty,
                            ShortageQty = 0m,
                            IsRisk = l.IsRisk,
                    })
                    .ToListAsync();
        }

        // ==================== WO POSITIONS ====================
        private async Task<int> GetWorkOrdersTotalCount(CancellationToken cancellationToken, GridQuery gridQuery)
        {
            IQueryable<WorkOrderPositionDB> query = beasContext.WorkOrderPositions.AsNoTracking();
            query = BuildFilter(query, gridQuery.Filter, WorkOrdersGridMap);
            return await query.CountAsync(cancellationToken);
        }

        private async Task<List<CockpitWorkOrderDto>> GetWorkOrdersPage(CancellationToken cancellationToken, GridQuery gridQuery)
        {
            IQueryable<WorkOrderPositionDB> query = beasContext.WorkOrderPositions.AsNoTracking();
            query = BuildFilter(query, gridQuery.Filter, WorkOrdersGridMap);
            // DocEntry breaks ties on the start date so that consecutive pages don't overlap or
            // skip rows.
            query = ApplySorting(query, gridQuery.Sort, WorkOrdersGridMap) ?? query.OrderBy(r => r.RealWOStartDate).ThenBy(r => r.DocEntry);

            // Skip and Take run on positions before any join, so the page size counts positions,
            // not joined rows. The inner join drops positions that have no work order, so a page
            // can come back shorter than MaxToShow.
            return (await query
                    .Skip(gridQuery.Page * gridQuery.MaxToShow)
                    .Take(gridQuery.MaxToShow)
                    .Join(beasContext.WorkOrders.AsNoTracking(), p => p.DocEntry, w => w.DocEntry, (p, w) => new
                    {
                            p.DocEntry,
                            p.DocSubEntry,
                            w.Location,
                            w.Closed,
                            RouteCode = p.RouteCode,
                            RouteDescription = p.RouteName,
                            p.RealWOStartDate,
                            w.DeliveryDate,
                            p.Operator_Comment,
                            p.LastOperationName,
                            p.LastOperationStatusCode,
                            p.ParentWO,
                            p.ExistsForecast
                    })
                    .GroupJoin(beasContext.SalesOrderLines.AsNoTracking(), p => new { p.DocEntry, p.DocSubEntry }, so => new { DocEntry = so.WorkOrderDocEntry, DocSubEntry = so.WorkOrderDocSubEntry }, (p, so) => new { p, so })
                    .SelectMany(x => x.so.DefaultIfEmpty(), (p, so) => new CockpitWorkOrderDto
                    {
                            WOPosition_DocEntry = p.p.DocEntry,
                            WOPosition_DocSubEntry = p.p.DocSubEntry,
                            WOPositionName = p.p.DocEntry + "-" + p.p.DocSubEntry,
                            Location = p.p.Location,
                            Closed = p.p.Closed,
                            IsManual = p.p.ParentWO.HasValue,
                            ExistsForecast = p.p.ExistsForecast,
                            Route_Code = p.p.RouteCode,
                            Route_Description = p.p.RouteDescription,
                            RealWOStartDate = p.p.RealWOStartDate,
                            DeliveryDate = p.p.DeliveryDate,
                            SO_DocEntry = so == null ? null : so.SalesOrderDocEntry,
                            SO_DocNum = so == null ? null : so.SalesOrderDocNum,
                            SO_Client_Code = so == null ? null : so.SalesOrderClientCode,
                            SO_Client_Name = so == null ? null : so.SalesOrderClientCode,
                            SO_Line_DeliveryDate = so == null ? null : so.DeliveryDate,
                            SO_MaterialRelease_Date = so == null ? null : so.MaterialReleaseDate,
                            Operator_Comment = p.p.Operator_Comment,
                            LastOperationName = p.p.LastOperationName,
                            LastOperationStatus = p.p.LastOperationStatusCode
                    })
                    .ToListAsync(cancellationToken))
                .GroupBy(row => new { row.WOPosition_DocEntry, row.WOPosition_DocSubEntry }).Select(g => g.First()).ToList();
        }

        private async Task<ProductionStatusesDto> GetProductionStatuses(CancellationToken cancellationToken)
        {
            DateTime today = DateTime.Today;
            DateTime tomorrow = today.AddDays(1);

            IQueryable<WorkOrderDB> wo = beasContext.WorkOrders.AsNoTracking();

            int total = await wo.Where(w => w.Closed == false).CountAsync(cancellationToken);
            // New includes orders created since midnight whether or not they are already closed.
            int newCount = await wo.Where(w => w.CreateDate != null && w.CreateDate >= today).CountAsync(cancellationToken);
            // Delayed means open with a delivery date before today.
            int delayed = await wo.Where(w => w.Closed == false && w.DeliveryDate != null && w.DeliveryDate < today).CountAsync(cancellationToken);
            int finishedToday = await wo.Where(w => w.Closed == true && w.ClosedDate != null && w.ClosedDate >= today && w.ClosedDate < tomorrow).CountAsync(cancellationToken);

            // Started orders are those with a time receipt or a production time entry. Both id
            // lists are loaded into memory and merged in a HashSet.
            var receiptDocEntries = await beasContext.WorkOrderTimeReceipts.AsNoTracking()
                .Select(r => r.DocEntry).Distinct().ToListAsync(cancellationToken);
            var productionTimeDocEntries = await beasContext.ProductionTimes.AsNoTracking()
                .Select(l => l.BelnrId).Distinct().ToListAsync(cancellationToken);
            var startedDocEntries = new HashSet<int>(receiptDocEntries.Concat(productionTimeDocEntries));
            var pendingDocEntries = await wo.Where(w => w.Closed == false && w.StartDate != null && w.StartDate < tomorrow)
                .Select(w => w.DocEntry).ToListAsync(cancellationToken);
            // To-start counts open orders due to start by today that appear in neither list.
            int toStart = pendingDocEntries.Count(id => !startedDocEntries.Contains(id));

            // Taken from the latest header; 0 when there is no header.
            int materialRequirements = await beasContext.MaterialRequirementsHeaders.AsNoTracking()
                .OrderByDescending(h => h.DocEntry)
                .Select(h => h.NumWOWithMaterialRequirements ?? 0)
                .FirstOrDefaultAsync(cancellationToken);

            // MinAsync over a nullable selector yields null when no order is late.
            DateTime? oldestWoDate = await wo.Where(w => w.Closed == false && w.DeliveryDate != null && w.DeliveryDate < today)
                    .MinAsync(w => w.DeliveryDate, cancellationToken);
            // Whole days from the oldest late delivery date to today. For example, a delivery date
            // three days ago gives 3.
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

        // ==================== RESOURCES ====================
        private async Task<int> GetResourcesTotalCount(CancellationToken cancellationToken, GridQuery gridQuery)
        {
            return await beasContext.Resources.AsNoTracking().CountAsync(cancellationToken);
        }

        private async Task<int> GetResourcePeriodDays(CancellationToken cancellationToken)
        {
            DateTime today = DateTime.Today;
            // Period length for the load column: the highest whole-unit usage of any active
            // resource of this branch over the last seven days, or 20 when there is no such
            // resource. The cast to int truncates the decimal sum.
            return await beasContext.Resources.AsNoTracking()
                .Where(o => o.BPLId == (int?)tenantProvider.BPLId && o.Active == "Y")
                .Select(o => new
                {
                        ProductionUnits = beasContext.WorkOrderTimeReceipts.AsNoTracking()
                            .Where(t => t.ResourceId == o.Code && tenantProvider.TenantDbForBPLId
                                .SelectMany(bpl => bpl.TenantDb == null ? new[] { new { UnitCode = 0m, NumHour = 0m } }
                                    : bpl.TenantDb.ProductionUnits.Where(pu => pu.Active == "Y")
                                        .Select(pu => new { UnitCode = (decimal?)pu.Code ?? 0m, NumHour = (decimal?)pu.NumHour ?? 0m }))
                                .Any(pu => pu.UnitCode == o.ProductionUnitCode))
                            .Where(t => t.EndTime != null && t.EndTime < DateTime.Now
                                && ((t.IniTime != null && t.IniTime < DateTime.Now && t.IniTime >= today.AddDays(-7))
                                    || (t.EndTime != null && t.EndTime < DateTime.Now && t.EndTime >= today.AddDays(-7))))
                            .Sum(t => (decimal?)((t.EndTimestamp.HasValue && t.IniTimestamp.HasValue)
                                ? (((decimal)(t.EndTimestamp.Value - t.IniTimestamp.Value) * 8m / 480m / 60m)
                                    * tenantProvider.TenantDbForBPLId
                                        .SelectMany(bpl => bpl.TenantDb == null ? new[] { new { UnitCode = 0m, NumHour = 0m } }
                                            : bpl.TenantDb.ProductionUnits.Where(pu => pu.Active == "Y")
                                                .Select(pu => new { UnitCode = (decimal?)pu.Code ?? 0m, NumHour = (decimal?)pu.NumHour ?? 0m }))
                                        .Where(pu => pu.UnitCode == o.ProductionUnitCode)
                                        .Select(pu => (decimal?)pu.NumHour).FirstOrDefault()!) : 0))
                    })
                    .MaxAsync(o => (int?)o.ProductionUnits) ?? 20;
        }

        private async Task<List<ResourceDto>> GetResourcesPage(CancellationToken cancellationToken, GridQuery gridQuery, int periodDays)
        {
            DateTime today = DateTime.Today;
            DateTime weekStart = GetMonday(today);

            var resources = await beasContext.Resources.AsNoTracking()
                .Where(o => o.BPLId == (int?)tenantProvider.BPLId && o.Active == "Y")
                .OrderBy(o => o.Code).Skip(gridQuery.Page * gridQuery.MaxToShow).Take(gridQuery.MaxToShow)
                .Select(o => new
                {
                        o.Code,
                        o.Description,
                        WOOperation_PreviousStatus_Code = "",
                        WOOperation_Status_Code = !beasContext.CurrentOperators.Any(co => co.ResourceCode == o.Code) ? "" : "I",
                        WOOperation_WorkOrderDocEntry = beasContext.CurrentOperators.Where(co => co.ResourceCode == o.Code).Take(1).Sum(co => (int?)co.DocEntry)!.Value,
                        WOOperation_WorkOrderDocSubEntry = beasContext.CurrentOperators.Where(co => co.ResourceCode == o.Code).Take(1).Sum(co => (int?)co.DocSubEntry)!.Value,
                        WOOperation_OperationSerialId = beasContext.CurrentOperators.Where(co => co.ResourceCode == o.Code).Take(1).Sum(co => (int?)co.WOOperationSerialId)!.Value,
                        Department = (string?)null,
                        Section = (string?)null,
                        ProductionUnit = (string?)null,
                        DailyLoad = (decimal?)null,
                        WeeklyLoad = (decimal?)null,
                        PeriodUsage = beasContext.WorkOrderTimeReceipts.AsNoTracking()
                            .Where(t => t.ResourceId == o.Code && tenantProvider.TenantDbForBPLId
                                .SelectMany(bpl => bpl.TenantDb == null ? new[] { new { UnitCode = 0m, NumHour = 0m } }
                                    : bpl.TenantDb.ProductionUnits.Where(pu => pu.Active == "Y")
                                        .Select(pu => new { UnitCode = (decimal?)pu.Code ?? 0m, NumHour = (decimal?)pu.NumHour ?? 0m }))
                                .Any(pu => pu.UnitCode == o.ProductionUnitCode))
                            .Where(t => t.EndTime != null && t.EndTime < DateTime.Now
                                && ((t.IniTime != null && t.IniTime < DateTime.Now && t.IniTime >= today.AddDays(-periodDays))
                                    || (t.EndTime != null && t.EndTime < DateTime.Now && t.EndTime >= today.AddDays(-periodDays))))
                            .Sum(t => (decimal?)((t.EndTimestamp.HasValue && t.IniTimestamp.HasValue)
                                ? (((decimal)(t.EndTimestamp.Value - t.IniTimestamp.Value) * 8m / 480m / 60m)
                                    * tenantProvider.TenantDbForBPLId
                                        .SelectMany(bpl => bpl.TenantDb == null ? new[] { new { UnitCode = 0m, NumHour = 0m } }
                                            : bpl.TenantDb.ProductionUnits.Where(pu => pu.Active == "Y")
                                                .Select(pu => new { UnitCode = (decimal?)pu.Code ?? 0m, NumHour = (decimal?)pu.NumHour ?? 0m }))
                                        .Where(pu => pu.UnitCode == o.ProductionUnitCode)
                                        .Select(pu => (decimal?)pu.NumHour).FirstOrDefault()!) : 0))
                    })
                    .ToListAsync(cancellationToken);

            var resultDtos = resources.Select(o => new ResourceDto
            {
                    Code = o.Code,
                    Description = o.Description,
                    WOOperation_PreviousStatus_Code = o.WOOperation_PreviousStatus_Code,
                    WOOperation_Status_Code = o.WOOperation_Status_Code,
                    WOOperation_WorkOrderDocEntry = o.WOOperation_WorkOrderDocEntry,
                    WOOperation_WorkOrderDocSubEntry = o.WOOperation_WorkOrderDocSubEntry,
                    WOOperation_OperationSerialId = o.WOOperation_OperationSerialId,
                    Department = o.Department,
                    Section = o.Section,
                    ProductionUnit = o.ProductionUnit,
                    DailyLoad = o.DailyLoad,
                    WeeklyLoad = o.WeeklyLoad,
                    PeriodUsage = o.PeriodUsage,
            }).ToList();

            // Daily load counts receipts that ended before now and whose start or end is on or
            // after yesterday's midnight, limited to active production units of the tenant.
            // Grouping by ResourceId keeps the dictionary keys unique.
            var dailyHoursDict = await beasContext.WorkOrderTimeReceipts.AsNoTracking()
                .Where(t => t.EndTime != null && t.EndTime < DateTime.Now
                    && ((t.IniTime != null && t.IniTime < DateTime.Now && t.IniTime >= today.AddDays(-1))
                        || (t.EndTime != null && t.EndTime < DateTime.Now && t.EndTime >= today.AddDays(-1)))
                    && tenantProvider.TenantDbForBPLId.SelectMany(bpl => bpl.TenantDb == null ? new[] { new { UnitCode = 0m, NumHour = 0m } }
                        : bpl.TenantDb.ProductionUnits.Where(pu => pu.Active == "Y")
                            .Select(pu => new { UnitCode = (decimal?)pu.Code ?? 0m, NumHour = (decimal?)pu.NumHour ?? 0m })).Any(pu => pu.UnitCode == t.ProductionUnitCode))
                .GroupBy(t => t.ResourceId)
                .Select(g => new { ResourceId = g.Key, TotalHours = g.Sum(t => (decimal?)((t.EndTimestamp.HasValue && t.IniTimestamp.HasValue)
                    ? (((decimal)(t.EndTimestamp.Value - t.IniTimestamp.Value) * 8m / 480m / 60m)
                        * tenantProvider.TenantDbForBPLId
                            .SelectMany(bpl => bpl.TenantDb == null ? new[] { new { UnitCode = 0m, NumHour = 0m } }
                                : bpl.TenantDb.ProductionUnits.Where(pu => pu.Active == "Y")
                                    .Select(pu => new { UnitCode = (decimal?)pu.Code ?? 0m, NumHour = (decimal?)pu.NumHour ?? 0m }))
                            .Where(pu => pu.UnitCode == t.ProductionUnitCode)
                            .Select(pu => (decimal?)pu.NumHour).FirstOrDefault()!) : 0))})
                .ToDictionaryAsync(x => x.ResourceId, x => x.TotalHours ?? 0, cancellationToken);

            // Weekly load uses the same rules as the daily load, but counts from Monday of the
            // current week.
            var weeklyHoursDict = await beasContext.WorkOrderTimeReceipts.AsNoTracking()
                .Where(t => t.EndTime != null && t.EndTime < DateTime.Now
                    && ((t.IniTime != null && t.IniTime < DateTime.Now && t.IniTime >= weekStart)
                        || (t.EndTime != null && t.EndTime < DateTime.Now && t.EndTime >= weekStart))
                    && tenantProvider.TenantDbForBPLId.SelectMany(bpl => bpl.TenantDb == null ? new[] { new { UnitCode = 0m, NumHour = 0m } }
                        : bpl.TenantDb.ProductionUnits.Where(pu => pu.Active == "Y")
                            .Select(pu => new { UnitCode = (decimal?)pu.Code ?? 0m, NumHour = (decimal?)pu.NumHour ?? 0m })).Any(pu => pu.UnitCode == t.ProductionUnitCode))
                .GroupBy(t => t.ResourceId)
                .Select(g => new { ResourceId = g.Key, TotalHours = g.Sum(t => (decimal?)((t.EndTimestamp.HasValue && t.IniTimestamp.HasValue)
                    ? (((decimal)(t.EndTimestamp.Value - t.IniTimestamp.Value) * 8m / 480m / 60m)
                        * tenantProvider.TenantDbForBPLId
                            .SelectMany(bpl => bpl.TenantDb == null ? new[] { new { UnitCode = 0m, NumHour = 0m } }
                                : bpl.TenantDb.ProductionUnits.Where(pu => pu.Active == "Y")
                                    .Select(pu => new { UnitCode = (decimal?)pu.Code ?? 0m, NumHour = (decimal?)pu.NumHour ?? 0m }))
                            .Where(pu => pu.UnitCode == t.ProductionUnitCode)
                            .Select(pu => (decimal?)pu.NumHour).FirstOrDefault()!) : 0))})
                .ToDictionaryAsync(x => x.ResourceId, x => x.TotalHours ?? 0, cancellationToken);

            return resultDtos.Select(r =>
            {
                // Resources that have no receipts in the window get 0.
                r.DailyLoad = dailyHoursDict.ContainsKey(r.Code) ? dailyHoursDict[r.Code] : 0;
                r.WeeklyLoad = weeklyHoursDict.ContainsKey(r.Code) ? weeklyHoursDict[r.Code] : 0;
                return r;
            }).ToList();
        }

        private static DateTime GetMonday(DateTime date)
        {
            // DayOfWeek runs from Sunday = 0 to Saturday = 6. Adding 6 modulo 7 gives the number
            // of days since Monday: Wednesday (3) goes back 2 days, Sunday (0) goes back 6.
            int daysToSubtract = ((int)date.DayOfWeek + 6) % 7;
            return date.Date.AddDays(-daysToSubtract);
        }

        // ==================== CHART WEEKLY DATA (generalized) ====================
        private async Task<WeeklyDataResult> GetPreviousWeeklyDataByStatus(string statusCode, CancellationToken cancellationToken, int weeks)
        {
            DateTime today = DateTime.Today;
            DateTime weekStart = GetMonday(today);
            DateTime weekEnd = weekStart.AddDays(7);

            var data = new List<int>();
            // Runs from the oldest week to the current one, so the values come out in
            // chronological order. i = 0 is the current, still running week. With weeks = 4 the
            // starts are weekStart - 21, -14, -7 and 0.
            for (int i = weeks - 1; i >= 0; i--)
            {
                DateTime start = weekStart.AddDays(-7 * i);
                DateTime end = start.AddDays(7);
                // Only positions without a parent work order are counted, bucketed by their real
                // start date within [start, end).
                int qty = await beasContext.WorkOrderPositions.AsNoTracking()
                    .Where(p => p.LastOperationStatusCode == statusCode && p.ParentWO == null && p.RealWOStartDate != null && p.RealWOStartDate >= start && p.RealWOStartDate < end)
                    .CountAsync(cancellationToken);
                data.Add(qty);
            }

            var labels = new List<string>();
            for (int i = 0; i < weeks; i++)
            {
                // weekEnd + 7 * (i - weeks) equals weekStart - 7 * (weeks - 1 - i), so label i
                // names the same week as value i. When weeks <= 0, both lists stay empty.
                DateTime start = weekEnd.AddDays(7 * (i - weeks));
                labels.Add("Week " + GetIsoWeekNumber(start));
            }

            return new WeeklyDataResult { Labels = labels, Values = data };
        }

        private static int GetIsoWeekNumber(DateTime date)
        {
            int dayOfWeek = (int)date.DayOfWeek;
            // Sunday is mapped to 7 so that it belongs to the week that began on the previous
            // Monday.
            if (dayOfWeek == 0) dayOfWeek = 7;
            DateTime thursday = date.AddDays(4 - dayOfWeek);
            // The ISO week belongs to the year of its Thursday. The week number is the Thursday's
            // day of year in blocks of seven. For example, a Thursday that is day 10 gives (10 -
            // 1) / 7 + 1 = 2.
            return (thursday.DayOfYear - 1) / 7 + 1;
        }

        public async Task<ResourceStatusInfo> LoadResourceStatusInfo(CancellationToken cancellationToken, string statusCode, string resourceId)
        {
            // Any code other than "P" or "I" is treated as waiting.
            return statusCode switch
            {
                    "P" => await GetProductionStatus(cancellationToken, resourceId),
                    "I" => await GetInterruptionStatus(cancellationToken, resourceId),
                    _ => await GetWaitingStatus(cancellationToken, resourceId)
            };
        }

        public async Task<WOOperationProgressionInfoDto> LoadWOOperationProgressionInfo(CancellationToken cancellationToken, int progressionId, int woId, int woPosId, int woOperationId)
        {
            int totalResults;
            List<WOOperationProgressionInfoResults> results;

            // 0 returns an empty result without querying; 1 or 3 read completed receipts; any
            // other value reads in-progress receipts. The count and the rows are fetched by
            // separate queries.
            if (progressionId == 0)
            {
                totalResults = 0;
                results = new List<WOOperationProgressionInfoResults>();
            }
            else if (progressionId == 1 || progressionId == 3)
            {
                totalResults = await GetCompletedTimeReceiptsCount(cancellationToken, woId, woPosId, woOperationId);
                results = await GetCompletedTimeReceipts(cancellationToken, woId, woPosId, woOperationId);
            }
            else
            {
                totalResults = await GetInProgressTimeReceiptsCount(cancellationToken, woId, woPosId, woOperationId);
                results = await GetInProgressTimeReceipts(cancellationToken, woId, woPosId, woOperationId);
            }

            return new WOOperationProgressionInfoDto { Total = totalResults, Results = results };
        }
    }
}
