/*
 * Serves the production cockpit: paged grids of resources, work orders and material-requirement
 * lines, a set of work-order status counters, and schedule-adherence, efficiency and throughput
 * figures for charts. Public Load methods hand off to private Get methods. Those methods build
 * read-only EF Core queries on the shared BeasDbContext and shape the rows into DTOs. The resource
 * and work-order grids count first and only fetch a page when the count is non-zero. The static
 * filter maps translate grid column names into entity members for filtering and ordering. The KPI
 * and chart methods sum minutes or quantities from fact tables over windows anchored at
 * DateTime.Today and turn those sums into percentages or weekly totals.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.MaterialRequirementsHeader;
using BeasBusiness.Models.Production.ResourceProduction;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Tenant;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;


namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        private readonly TenantProvider tenantProvider;
        private readonly BeasDbContext beasContext;

        /// <summary>
        /// Pairs each material-requirements grid column with the entity member behind it, member by
        /// member in the same order. Most names match, but the grid's ItemUom column is paired with
        /// QUOMDesc. The map is passed to BuildFilter and BuildOrder, so a column added to the grid
        /// needs an entry in both projections.
        /// </summary>
        static readonly ExpressionFilterMap<MaterialRequirementsLineDB> MaterialRequirementsGridMap = new(x => new
        {
            x.ItemCode,
            x.ItemName,
            x.ItemUom,
            x.Available,
            x.ExpectedParFirm,
            x.TotalSale,
            x.TotalCompra,
            x.TotalReceipt,
            x.TotalNequi,
            x.OrderPurchaseQty,
            x.OrderPurchaseDate,
            x.Suggestion,
            x.WoDocNums,
            x.WoDeadDates,
            x.ItemLongName,
            x.ColorCode,
            x.ColorName,
            x.WoCount
        })
        { SystemNameMap = x => new
        {
            x.ItemCode,
            x.ItemName,
            ItemUom = x.QUOMDesc,
            x.Available,
            x.ExpectedParFirm,
            x.TotalSale,
            x.TotalCompra,
            x.TotalReceipt,
            x.TotalNequi,
            x.OrderPurchaseQty,
            x.OrderPurchaseDate,
            x.Suggestion,
            x.WoDocNums,
            x.WoDeadDates,
            x.ItemLongName,
            x.ColorCode,
            x.ColorName,
            x.WoCount
        }};

        /// <summary>
        /// Work-order grid map: DeliveryDate, Status and StatusDesc are paired with members of the
        /// related WorkOrder rather than the position itself. All other columns map to same-named
        /// members of WorkOrderPositionDB.
        /// </summary>
        static readonly ExpressionFilterMap<WorkOrderPositionDB> WorkOrdersGridMap = new(x => new
        {
            x.DocNum,
            x.DeliveryDate,
            x.Status,
            x.StatusDesc,
            x.ItemCode,
            x.ItemName,
            x.Color,
            x.ColorDesc,
            x.PlannedQty,
            x.CmpltQty,
            x.PlannedStartDate,
            x.CmpltPerc,
            x.WoId,
            x.DocEntry,
            x.LineNum,
        })
        { SystemNameMap = x => new
        {
            x.DocNum,
            x.WorkOrder.DeliveryDate,
            x.WorkOrder.Status,
            x.WorkOrder.StatusDesc,
            x.ItemCode,
            x.ItemName,
            x.Color,
            x.ColorDesc,
            x.PlannedQty,
            x.CmpltQty,
            x.PlannedStartDate,
            x.CmpltPerc,
            x.WoId,
            x.DocEntry,
            x.LineNum,
        }};

        /// <summary>
        /// Both dependencies come from the caller. The queries below run on beasContext, so every
        /// awaited query shares that one context.
        /// </summary>
        public CockpitService(BeasDbContext beasContext, TenantProvider tenantProvider)
        {
            this.beasContext = beasContext;
            this.tenantProvider = tenantProvider;
        }

        public async Task<ProductionStatusesDto> LoadProductionStatuses(CancellationToken cancellationToken)
            => await GetProductionStatuses(cancellationToken);

        /// <summary>
        /// Returns one page of resources together with the periodDays value used to build it. The
        /// value is echoed back in HeaderInfo so the client can send it again with later pages.
        /// </summary>
        public async Task<BeasResults<ResourceDto>> LoadResources(CancellationToken cancellationToken, GridQuery gridQuery)
        {
            var totalCount = await GetResourcesTotalCount(cancellationToken, gridQuery);

            // When Info is present it must hold a periodDays number, since GetProperty and
            // GetInt32 throw otherwise. Only a null Info falls back to the stored period from
            // GetResourcePeriodDays.
            var periodDays = gridQuery.Info?.GetProperty("periodDays").GetInt32()
                          ?? await GetResourcePeriodDays(cancellationToken);

            // A zero count skips the page query and returns an empty list, while Page and PageSize
            // are still echoed from the request.
            var results = totalCount == 0
                ? []
                : await GetResourcesPage(cancellationToken, gridQuery, periodDays);

            return new BeasResults<ResourceDto>
            {
                HeaderInfo = new { periodDays },
                TotalCount = totalCount,
                Results = results,
                Page = gridQuery.Page,
                PageSize = gridQuery.MaxToShow
            };
        }

        /// <summary>
        /// Same count-then-page flow as LoadResources, but with no header information.
        /// </summary>
        public async Task<BeasResults<CockpitWorkOrderDto>> LoadWorkOrders(CancellationToken cancellationToken, GridQuery gridQuery)
        {
            var totalCount = await GetWorkOrdersTotalCount(cancellationToken, gridQuery);
            var results = totalCount == 0
                ? []
                : await GetWorkOrdersPage(cancellationToken, gridQuery);

            return new BeasResults<CockpitWorkOrderDto>
            {
                TotalCount = totalCount,
                Results = results,
                Page = gridQuery.Page,
                PageSize = gridQuery.MaxToShow
            };
        }

        public async Task<BeasResults<MaterialRequirementsDto>> LoadMaterialRequirements(CancellationToken cancellationToken, GridQuery gridQuery)
        {
            var header = await GetMaterialRequirementsHeader(cancellationToken);
            // With no header, the method returns an empty page at once, with a null
            // calculationDate.
            if (header == null)
                return new BeasResults<MaterialRequirementsDto>
                {
                    HeaderInfo = new { calculationDate = header?.CalculationDate },
                    TotalCount = header?.Total ?? 0,
                    Results = [],
                    Page = gridQuery.Page,
                    PageSize = gridQuery.MaxToShow
                };

            // The header's lines are always counted, with the request's filter applied when present,
            // because the header's stored total counts work orders rather than lines.
            var totalCount = await GetMaterialRequirementsFilteredCount(gridQuery, header.Id);

            // Filter, order and paging come from gridQuery, and the result is scoped to the lines
            // of the newest header.
            var results = await GetMaterialRequirementsPage(gridQuery, header.Id);

            return new BeasResults<MaterialRequirementsDto>
            {
                HeaderInfo = new { calculationDate = header.CalculationDate },
                TotalCount = totalCount,
                Results = results,
                Page = gridQuery.Page,
                PageSize = gridQuery.MaxToShow
            };
        }

        /// <summary>
        /// Picks the header with the highest DocEntry as the latest calculation. It yields null
        /// when no header exists, and a null NumWOWithMaterialRequirements becomes a Total of 0.
        /// </summary>
        async Task<MaterialRequirementsHeaderDto?> GetMaterialRequirementsHeader(CancellationToken cancellationToken)
            => await beasContext.MaterialRequirementsHeaders
                .AsNoTracking()
                .OrderByDescending(h => h.DocEntry)
                .Select(h => new MaterialRequirementsHeaderDto
                {
                    Id = h.DocEntry,
                    CalculationDate = h.DocDate!.Value,
                    Total = h.NumWOWithMaterialRequirements ?? 0
                })
                .FirstOrDefaultAsync(cancellationToken);

        /// <summary>
        /// Applies the same DocEntry scope and filter as GetMaterialRequirementsPage, so the total
        /// matches the rows the pages are drawn from.
        /// </summary>
        async Task<int> GetMaterialRequirementsFilteredCount(GridQuery gridQuery, int docEntry)
            => await beasContext.MaterialRequirementsLines
                .AsNoTracking()
                .Where(l => l.DocEntry == docEntry)
                .BuildFilter(gridQuery.Filter, MaterialRequirementsGridMap)
                .CountAsync();

        /// <summary>
        /// Filters before ordering and ordering before paging, so a page is a slice of the
        /// filtered, sorted set. Nullable quantities become 0, and Description joins name and unit,
        /// for example an item "Bolt" with unit "pcs" gives "Bolt (pcs)".
        /// </summary>
        async Task<List<MaterialRequirementsDto>> GetMaterialRequirementsPage(GridQuery gridQuery, int docEntry)
            => await beasContext.MaterialRequirementsLines
                .AsNoTracking()
                .Where(l => l.DocEntry == docEntry)
                .BuildFilter(gridQuery.Filter, MaterialRequirementsGridMap)
                .BuildOrder(gridQuery.Order, MaterialRequirementsGridMap)
                .Paginate(gridQuery.MaxToShow, gridQuery.Page)
                .Select(l => new MaterialRequirementsDto
                {
                    DocEntry = l.DocEntry,
                    LineNum = l.LineNum,
                    ItemCode = l.ItemCode,
                    Description = $"{l.ItemName} ({l.QUOMDesc})",
                    Available = l.Available ?? 0,
                    ExpectedParFirm = l.ExpectedParFirm ?? 0,
                    TotalSale = l.TotalSale ?? 0,
                    TotalPurchase = l.TotalCompra ?? 0,
                    TotalReceipt = l.TotalReceipt ?? 0,
                    TotalNequi = l.TotalNequi ?? 0,
                    OrderPurchaseQty = l.OrderPurchaseQty ?? 0,
                    OrderPurchaseDate = l.OrderPurchaseDate,
                    Suggestion = l.Suggestion ?? 0,
                    WoDocNums = l.WoDocNums,
                    WoDeadDates = l.WoDeadDates,
                    Description2 = l.ItemLongName,
                    ColorCode = l.ColorCode,
                    Color = l.ColorName,
                    NumOfWOs = l.WoCount ?? 0
                })
                .ToListAsync();

        /// <summary>
        /// Builds the cockpit counters from several separate queries, all awaited in turn. A
        /// DbContext does not allow two operations at once, so none of them can run in parallel.
        /// </summary>
        async Task<ProductionStatusesDto> GetProductionStatuses(CancellationToken cancellationToken)
        {
            var today = DateTime.Today;
            var tomorrow = today.AddDays(1);
            // The queryable is reused as a base: each Where below composes a new query, and
            // nothing runs until a Count, Min or ToList executes it.
            var wo = beasContext.WorkOrders.AsNoTracking();

            // Total counts only open work orders. New counts any work order created today or
            // later, whether open or closed.
            var total = await wo.Where(w => w.Closed == false).CountAsync(cancellationToken);
            var newCount = await wo.Where(w => w.CreateDate != null && w.CreateDate >= today).CountAsync(cancellationToken);
            var delayed = await wo
                .Where(w => w.Closed == false && w.DeliveryDate != null && w.DeliveryDate < today)
                .CountAsync(cancellationToken);
            // Closed today means ClosedDate falls in the half-open range from midnight today to
            // midnight tomorrow.
            var finishedToday = await wo
                .Where(w => w.Closed == true && w.ClosedDate != null && w.ClosedDate >= today && w.ClosedDate < tomorrow)
                .CountAsync(cancellationToken);

            // WOs started = existe em WorkOrderTimeReceipts OR em ProductionTimes
            var receiptIds = await beasContext.WorkOrderTimeReceipts
                .AsNoTracking()
                .Select(r => r.DocEntry)
                .Distinct()
                .ToListAsync(cancellationToken);
            var prodTimeIds = await beasContext.ProductionTimes
                .AsNoTracking()
                .Select(l => l.BelnrId)
                .Distinct()
                .ToListAsync(cancellationToken);
            // Merges the ids from both sources into one set so that a work order found in both is
            // counted once and lookups below are constant time.
            var startedDocEntries = new HashSet<int>();
            foreach (var id in receiptIds) startedDocEntries.Add(id);
            foreach (var id in prodTimeIds) startedDocEntries.Add(id);

            // Candidates are open work orders whose StartDate is before tomorrow, so anything
            // planned to start today or earlier.
            var candidates = await wo
                .Where(w => w.Closed == false && w.StartDate != null && w.StartDate < tomorrow)
                .Select(w => w.DocEntry)
                .ToListAsync(cancellationToken);

            // Runs in memory: a candidate counts as still to start when it has no time receipt and
            // no production time. With candidates 5, 6 and 7 and started ids 6 and 9, toStart is
            // 2.
            var toStart = candidates.Count(id => !startedDocEntries.Contains(id));

            // Same latest-header rule as GetMaterialRequirementsHeader. An empty table gives 0
            // through FirstOrDefaultAsync on an int.
            var materialRequirements = await beasContext.MaterialRequirementsHeaders
                .AsNoTracking()
                .OrderByDescending(h => h.DocEntry)
                .Select(h => h.NumWOWithMaterialRequirements ?? 0)
                .FirstOrDefaultAsync(cancellationToken);

            // Casting to DateTime? makes MinAsync return null when no open work order is overdue,
            // instead of throwing on an empty set.
            var oldestDue = await wo
                .Where(w => w.Closed == false && w.DeliveryDate != null && w.DeliveryDate < today)
                .MinAsync(w => (DateTime?)w.DeliveryDate, cancellationToken);

            // Whole days from the oldest overdue delivery date to today, with its time part
            // dropped. A delivery due ten days ago gives 10, and no overdue work order gives null.
            int? maxDelayDays = oldestDue.HasValue
                ? (today - oldestDue.Value.Date).Days
                : (int?)null;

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

        /// <summary>
        /// The two KPIs are awaited one after the other on the same context.
        /// </summary>
        public async Task<CockpitKpisDto> LoadCockpitKpis(CancellationToken cancellationToken)
        {
            var scheduleAdherence = await GetScheduleAdherence(cancellationToken);
            var productionEfficiency = await GetProductionEfficiency(cancellationToken);
            return new CockpitKpisDto
            {
                ScheduleAdherence = scheduleAdherence,
                ProductionEfficiency = productionEfficiency
            };
        }

        /// <summary>
        /// Compares actual routing minutes with expected routing minutes for today and for the span
        /// from one month back up to today.
        /// </summary>
        async Task<KpiPeriodValues> GetScheduleAdherence(CancellationToken cancellationToken)
        {
            var today = DateTime.Today;
            var lastMonth = today.AddMonths(-1);

            // GroupBy on a constant puts every matching row in one group, so both sums come from a
            // single query. With no rows there is no group and the result is null.
            var todayGrouped = await beasContext.FactScheduleAdherence
                .AsNoTracking()
                .Where(f => f.Fecha >= today && f.Fecha <= today.AddDays(1))
                .GroupBy(_ => 1)
                .Select(g => new
                {
                    Expected = g.Select(f => (decimal?)f.ExpectedRoutingMinutes).Sum(),
                    Actual = g.Select(f => (decimal?)f.ActualRoutingMinutes).Sum()
                })
                .FirstOrDefaultAsync(cancellationToken);

            var lastMonthGrouped = await beasContext.FactScheduleAdherence
                .AsNoTracking()
                .Where(f => f.Fecha >= lastMonth && f.Fecha <= today)
                .GroupBy(_ => 1)
                .Select(g => new
                {
                    Expected = g.Select(f => (decimal?)f.ExpectedRoutingMinutes).Sum(),
                    Actual = g.Select(f => (decimal?)f.ActualRoutingMinutes).Sum()
                })
                .FirstOrDefaultAsync(cancellationToken);

            // A missing group or a null sum becomes 0 so the percentage helper always gets
            // numbers.
            var expectedToday = todayGrouped?.Expected ?? 0m;
            var actualToday = todayGrouped?.Actual ?? 0m;
            var expectedLastMonth = lastMonthGrouped?.Expected ?? 0m;
            var actualLastMonth = lastMonthGrouped?.Actual ?? 0m;

            // Actual over expected as a percentage rounded to two places. Actual 90 and expected
            // 120 gives 75.00. With expected 0, the result is 100 when actual is also 0 and 0
            // otherwise, which avoids dividing by zero.
            double Pct(decimal actual, decimal expected) =>
                expected == 0m
                    ? (actual == 0m ? 100d : 0d)
                    : Math.Round((double)(actual / expected) * 100d, 2);

            return new KpiPeriodValues
            {
                Today = Pct(actualToday, expectedToday),
                LastMonth = Pct(actualLastMonth, expectedLastMonth)
            };
        }

        /// <summary>
        /// Efficiency is standard minutes over actual minutes, each the sum of setup and run
        /// minutes, for today and for the last month.
        /// </summary>
        async Task<KpiPeriodValues> GetProductionEfficiency(CancellationToken cancellationToken)
        {
            var today = DateTime.Today;
            var lastMonth = today.AddMonths(-1);

            // Setup and run are added per row as nullable decimals, so a row with either value
            // null adds null to the sum, which SQL SUM skips.
            var todayInterval = await beasContext.FactProductionEfficiency
                .AsNoTracking()
                .Where(f => f.Fecha >= today && f.Fecha <= today.AddDays(1))
                .GroupBy(_ => 1)
                .Select(g => new
                {
                    Standard = g.Select(f => (decimal?)f.StandardSetupMinutes + (decimal?)f.StandardRunMinutes).Sum(),
                    Actual = g.Select(f => (decimal?)f.ActualSetupMinutes + (decimal?)f.ActualRunMinutes).Sum()
                })
                .FirstOrDefaultAsync(cancellationToken);

            var lastMonthInterval = await beasContext.FactProductionEfficiency
                .AsNoTracking()
                .Where(f => f.Fecha >= lastMonth && f.Fecha <= today)
                .GroupBy(_ => 1)
                .Select(g => new
                {
                    Standard = g.Select(f => (decimal?)f.StandardSetupMinutes + (decimal?)f.StandardRunMinutes).Sum(),
                    Actual = g.Select(f => (decimal?)f.ActualSetupMinutes + (decimal?)f.ActualRunMinutes).Sum()
                })
                .FirstOrDefaultAsync(cancellationToken);

            var stdToday = todayInterval?.Standard ?? 0m;
            var actualToday = todayInterval?.Actual ?? 0m;
            var stdLastMonth = lastMonthInterval?.Standard ?? 0m;
            var actualLastMonth = lastMonthInterval?.Actual ?? 0m;

            // The ratio is the inverse of schedule adherence: standard over actual. Standard 90
            // and actual 120 gives 75.00, and less actual time than standard gives more than 100.
            // A zero actual total gives 100 when standard is also 0 and 0 otherwise.
            double Pct(decimal standard, decimal actual) =>
                actual == 0m
                    ? (standard == 0m ? 100d : 0d)
                    : Math.Round((double)(standard / actual) * 100d, 2);

            return new KpiPeriodValues
            {
                Today = Pct(stdToday, actualToday),
                LastMonth = Pct(stdLastMonth, actualLastMonth)
            };
        }

        public async Task<ProductionEfficiencyMonthlyDto> LoadProductionEfficiencyMonthly(int months, CancellationToken cancellationToken)
            => await GetProductionEfficiencyMonthly(months, cancellationToken);

        /// <summary>
        /// Returns exactly one point per month in the window, oldest first, including months with
        /// no data.
        /// </summary>
        async Task<ProductionEfficiencyMonthlyDto> GetProductionEfficiencyMonthly(int months, CancellationToken cancellationToken)
        {
            // The first day of the month months-1 before the current one. With months = 3 the
            // window starts two months back and runs to today. A months value of 0 or less yields
            // no points from the loop below.
            var cutoffMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-(months - 1));
            var today = DateTime.Today;

            // Groups by the fact's own Ano and Mes columns rather than by Fecha. Groups with a
            // null year or month are dropped after grouping.
            var monthlyRows = await beasContext.FactProductionEfficiency
                .AsNoTracking()
                .Where(f => f.Fecha >= cutoffMonth && f.Fecha <= today)
                .GroupBy(f => new { f.Ano, f.Mes })
                .Select(g => new
                {
                    Year = g.Key.Ano,
                    Month = g.Key.Mes,
                    Standard = g.Select(f => (decimal?)f.StandardSetupMinutes + (decimal?)f.StandardRunMinutes).Sum(),
                    Actual = g.Select(f => (decimal?)f.ActualSetupMinutes + (decimal?)f.ActualRunMinutes).Sum()
                })
                .Where(r => r.Year != null && r.Month != null)
                .OrderBy(r => r.Year).ThenBy(r => r.Month)
                .ToListAsync(cancellationToken);

            var points = new List<MonthlyChartPoint>();
            for (int i = 0; i < months; i++)
            {
                var monthDate = cutoffMonth.AddMonths(i);
                var y = monthDate.Year;
                var m = monthDate.Month;
                // Looks up the month in memory, so gaps in the query result are filled here.
                var row = monthlyRows.FirstOrDefault(r => r.Year == y && r.Month == m);

                double value;
                // A month with no fact rows plots as 0. A month whose rows sum to zero standard
                // and zero actual plots as 100 through the branch below.
                if (row is null) value = 0d;
                else
                {
                    var std = row.Standard ?? 0m;
                    var act = row.Actual ?? 0m;
                    value = act == 0m
                        ? (std == 0m ? 100d : 0d)
                        : Math.Round((double)(std / act) * 100d, 2);
                }

                points.Add(new MonthlyChartPoint
                {
                    Year = y,
                    Month = m,
                    Label = MonthShortName(m),
                    Value = value
                });
            }

            return new ProductionEfficiencyMonthlyDto { Months = points };
        }

        public async Task<ThroughputWeeklyDto> LoadThroughputWeekly(int weeks, CancellationToken cancellationToken)
            => await GetThroughputWeekly(weeks, cancellationToken);

        /// <summary>
        /// Returns one point per Monday-based week, oldest first, ending with the week that
        /// contains today.
        /// </summary>
        async Task<ThroughputWeeklyDto> GetThroughputWeekly(int weeks, CancellationToken cancellationToken)
        {
            var today = DateTime.Today;
            var dow = (int)today.DayOfWeek;
            // DayOfWeek counts from Sunday as 0, so Sunday maps to 6 and Wednesday (3) maps to 2.
            // That makes thisMonday the Monday on or before today.
            var offset = dow == 0 ? 6 : dow - 1;
            var thisMonday = today.AddDays(-offset);
            // With weeks = 4 the window starts 21 days before this Monday. endDate is next Monday,
            // so the current week is included in full.
            var cutoffMonday = thisMonday.AddDays(-7 * (weeks - 1));
            var endDate = thisMonday.AddDays(7);

            // Sums per calendar day in the database. The days are then placed into weeks in
            // memory, because grouping by week would need week arithmetic in the query.
            var weeklyRows = await beasContext.FactThroughput
                .AsNoTracking()
                .Where(f => f.Fecha >= cutoffMonday && f.Fecha < endDate)
                .GroupBy(f => f.Fecha!.Value.Date)
                .Select(g => new
                {
                    DayDate = g.Key,
                    Throughput = g.Select(f => (decimal?)f.ThroughputQty).Sum(),
                    DemandPlanned = g.Select(f => (decimal?)f.DemandQtyPlanned).Sum()
                })
                .ToListAsync(cancellationToken);

            var points = new List<WeeklyChartPoint>();
            for (int i = 0; i < weeks; i++)
            {
                var weekStart = cutoffMonday.AddDays(7 * i);
                var label = $"{weekStart:dd/MM}";
                // Each week takes the days from its Monday up to, but not including, the following
                // Monday. A week with no rows gets a throughput of 0.
                var rows = weeklyRows.Where(r => r.DayDate >= weekStart && r.DayDate < weekStart.AddDays(7));

                double tp = 0;
                // Only the throughput sum is charted, rounded to two places after all days of the
                // week have been added.
                foreach (var r in rows) tp += (double)(r.Throughput ?? 0m);

                points.Add(new WeeklyChartPoint
                {
                    WeekStart = weekStart,
                    WeekLabel = label,
                    Throughput = Math.Round(tp, 2)
                });
            }

            return new ThroughputWeeklyDto { Weeks = points };
        }

        /// <summary>
        /// Lowercase three-letter labels for the monthly chart. Any value outside 1 to 12 gives an
        /// empty string.
        /// </summary>
        static string MonthShortName(int month) => month switch
        {
            1 => "jan",
            2 => "fev",
            3 => "mar",
            4 => "abr",
            5 => "mai",
            6 => "jun",
            7 => "jul",
            8 => "ago",
            9 => "set",
            10 => "out",
            11 => "nov",
            12 => "dez",
            _ => string.Empty
        };

        public async Task<ResourceStatusInfo?> LoadResourceStatusInfo(CancellationToken cancellationToken, string statusCode, string resourceId)
            => statusCode switch
            {
                "P" => await GetProductionStatus(cancellationToken, resourceId),
                "I" => await GetInterruptionStatus(cancellationToken, resourceId),
                _ => await GetWaitingStatus(cancellationToken, resourceId),
            };

        /// <summary>
        /// The progression id decides which time receipts are listed for the given work order,
        /// position and operation. The count and the list come from two separate queries.
        /// </summary>
        public async Task<WOOperationProgressionInfoDto> LoadWOOperationProgressionInfo(CancellationToken cancellationToken, int progressionId, int woId, int woPosId, int woOperationId)
        {
            int totalResults;
            List<WOOperationProgressionInfoResults> resultsList;
            // Progression 0 returns an empty result without touching the database.
            if (progressionId == 0)
            {
                totalResults = 0;
                resultsList = [];
            }
            else if (progressionId == 1 || progressionId == 3)
            {
                // Progressions 1 and 3 both read completed time receipts.
                totalResults = await GetCompletedTimeReceiptsCount(cancellationToken, woId, woPosId, woOperationId);
                resultsList = await GetCompletedTimeReceipts(cancellationToken, woId, woPosId, woOperationId);
            }
            else
            {
                // Every remaining progression value, including negatives and values above 3, reads
                // in-progress time receipts.
                totalResults = await GetInProgressTimeReceiptsCount(cancellationToken, woId, woPosId, woOperationId);
                resultsList = await GetInProgressTimeReceipts(cancellationToken, woId, woPosId, woOperationId);
            }

            return new WOOperationProgressionInfoDto
            {
                Total = totalResults,
                Results = resultsList,
            };
        }
    }
}
