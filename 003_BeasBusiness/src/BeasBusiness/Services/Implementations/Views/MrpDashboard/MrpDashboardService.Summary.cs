using BeasBusiness.Data;
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Models.Views.MrpDashboard;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System.Data;
using System.Globalization;

namespace BeasBusiness.Services.Implementations.Views.MrpDashboard
{
    /// <summary>
    /// Builds the MRP dashboard for a scenario from grouped totals over its results and its
    /// detail lines, plus the per-item risk table, the overdue supplies and the action queue
    /// derived from them.
    /// </summary>
    public partial class MrpDashboardService : IMrpDashboardRepository
    {
        /// <summary>
        /// Turns the already-assembled risk items and overdue lines into a bounded action
        /// queue. Pure assembly, no I/O; see <see cref="GetSummaryAsync"/> for where the
        /// inputs come from.
        /// </summary>
        private static List<MrpDashboardActionDto> BuildActions(
            List<MrpDashboardRiskItemDto> riskItems,
            List<MrpDashboardSupplyLineDto> overdueSupplies,
            Dictionary<string, ResultRow> resultsByItem,
            DateTime today)
        {
            // DaysLate is set only when the first shortage date falls strictly before today,
            // comparing dates without the time. A shortage due today gets null, not 0.
            IEnumerable<MrpDashboardActionDto> shortageActions = riskItems.Select(item => new MrpDashboardActionDto
            {
                Type = item.Action,
                Urgency = item.Urgency,
                ItemCode = item.ItemCode,
                ItemName = item.ItemName,
                Uom = item.Uom,
                Quantity = ActionQuantity(item),
                Value = ActionQuantity(item) * item.UnitPrice,
                DueDate = item.FirstShortageDate,
                OrderByDate = item.OrderByDate,
                DaysLate = item.FirstShortageDate.HasValue && item.FirstShortageDate.Value.Date < today
                    ? (today - item.FirstShortageDate.Value.Date).Days
                    : null,
                LeadTime = item.LeadTime,
                Supplier = item.SupplierName ?? item.Supplier
            });

            // Every overdue supply line becomes an expedite action with overdue urgency, so these
            // outrank every shortage action in the sort.
            IEnumerable<MrpDashboardActionDto> expediteActions = overdueSupplies.Select(line =>
            {
                // resultsByItem holds only the overdue lines' item codes. A missing row leaves
                // Value at 0 and LeadTime null, so such lines sort after the valued overdue ones.
                ResultRow? row = resultsByItem.GetValueOrDefault(line.ItemCode);
                return new MrpDashboardActionDto
                {
                    Type = "expedite",
                    Urgency = "overdue",
                    ItemCode = line.ItemCode,
                    ItemName = line.ItemName,
                    Uom = line.Uom,
                    Quantity = line.Quantity,
                    Value = row is null ? 0m : line.Quantity * UnitPrice(row),
                    DueDate = line.Date,
                    OrderByDate = null,
                    DaysLate = line.DaysLate,
                    LeadTime = row is null ? null : EffectiveLeadTime(row),
                    Supplier = line.Supplier,
                    Reference = line.Name,
                    DocEntry = line.DocEntry
                };
            });

            // Actions sort by urgency rank first, then by value, then by quantity, both
            // descending. Only the first MaxActions survive, so the action counts in the KPIs
            // describe this trimmed queue rather than every risk item and overdue line.
            return shortageActions.Concat(expediteActions)
                .OrderBy(action => UrgencyRank(action.Urgency))
                .ThenByDescending(action => action.Value)
                .ThenByDescending(action => action.Quantity)
                .Take(MaxActions)
                .ToList();
        }

        /// <summary>
        /// The quantity a shortage action asks for: the shortage quantity, raised to the open
        /// order quantity when a shortage item has an open order.
        /// </summary>
        private static decimal ActionQuantity(MrpDashboardRiskItemDto item)
        {
            // An open order larger than the shortage wins. For example, a shortage of 30 with an
            // order of 50 asks for 50. Non-shortage states always use the shortage quantity.
            if (item.State == "shortage" && item.OrderQuantity > 0)
            {
                return Math.Max(item.OrderQuantity, item.ShortageQuantity);
            }

            // This covers the below-minimum and over-maximum states and shortages without an open
            // order.
            return item.ShortageQuantity;
        }

        /// <summary>
        /// Severity order for a risk state; unknown states sort last rather than vanishing.
        /// </summary>
        private static int StateRank(string state) =>
            state switch
            {
                "shortage" => 0,
                "belowMinimum" => 1,
                "overMaximum" => 2,
                _ => 3
            };

        /// <summary>
        /// Urgency order for the action queue, worst first; unknown urgencies sort last.
        /// </summary>
        private static int UrgencyRank(string urgency) =>
            urgency switch
            {
                "overdue" => 0,
                "now" => 1,
                "soon" => 2,
                _ => 3
            };

        /// <summary>
        /// Assembles the whole dashboard payload: the grouped reads, the timeline and
        /// buckets, the risk and expedite lists, and finally the KPIs derived from all of
        /// the above. Returns null when the scenario does not exist.
        /// </summary>
        public async Task<MrpDashboardSummaryDto?> GetSummaryAsync(int scenarioId, CancellationToken cancellationToken)
        {
            MrpScenarioDB? scenario = await beasContext.MrpScenarios
                .AsNoTracking()
                .FirstOrDefaultAsync(s => s.Id == scenarioId, cancellationToken);
            // A missing scenario returns null before any other query runs.
            if (scenario is null)
            {
                return null;
            }

            // This is the local date at midnight. All overdue, lateness and current-week checks
            // compare against it, while the scenario DTO separately receives the current time.
            DateTime today = DateTime.Today;

            List<ResultGroupTotals> groups = await ResultGroupTotalsQuery(scenarioId)
                .ToListAsync(cancellationToken);
            // The per-group totals are summed into one scenario total. The unsummed list is still
            // needed later for the per-group breakdown.
            ResultGroupTotals results = Total(groups);

            WeekTotals? weeks = await WeekTotalsQuery(scenarioId)
                .FirstOrDefaultAsync(cancellationToken);
            string currency = await LoadCurrencyAsync(scenarioId, cancellationToken);

            List<DetailDayTotals> days = await DetailDayTotalsQuery(scenarioId).ToListAsync(cancellationToken);
            List<DetailTotals> demandSources = await DemandSourceTotalsQuery(scenarioId).ToListAsync(cancellationToken);
            List<DetailTotals> supplySources = await SupplySourceTotalsQuery(scenarioId).ToListAsync(cancellationToken);
            List<CustomerDemandTotals> customerDemand = await CustomerDemandTotalsQuery(scenarioId).ToListAsync(cancellationToken);
            List<WorkOrderDemandTotals> workOrderDemand = await WorkOrderDemandTotalsQuery(scenarioId).ToListAsync(cancellationToken);
            Dictionary<string, string> workOrderProducts = await LoadWorkOrderProductsAsync(
                workOrderDemand.Select(d => d.WorkOrder), cancellationToken);
            Dictionary<int, string> groupNames = await LoadGroupNamesAsync(cancellationToken);
            List<MrpDashboardPlannedOrderDto> plannedOrders = await LoadPlannedOrdersAsync(cancellationToken);

            // The expedite list reuses the overdue items' results for price and lead time.
            List<MrpDashboardRiskItemDto> riskItems = await LoadRiskItemsAsync(scenarioId, groupNames, today, cancellationToken);
            // The overdue lines must be loaded before the results lookup, because their item codes
            // decide which results are read.
            List<DetailRow> overdueLines = await LoadOverdueSuppliesAsync(scenarioId, today, cancellationToken);
            Dictionary<string, ResultRow> resultsByItem = await LoadResultsByItemAsync(
                scenarioId, overdueLines.Select(l => l.ItemCode), cancellationToken);
            // The overdue supplies are built from the same results lookup that the expedite
            // actions use for price and lead time.
            List<MrpDashboardSupplyLineDto> overdueSupplies = BuildOverdueSupplies(overdueLines, resultsByItem, today);

            List<MrpDashboardActionDto> actions = BuildActions(riskItems, overdueSupplies, resultsByItem, today);

            // The counts passed to the scenario DTO reuse the same totals as the KPIs, so both
            // views agree.
            ScenarioResultCounts counts = new ScenarioResultCounts
            {
                ScenarioId = scenarioId,
                ItemsPlanned = results.Planned,
                ItemsExploded = results.Rows - results.Planned,
                ItemsShortage = results.Shortage
            };

            return new MrpDashboardSummaryDto
            {
                Scenario = ToScenarioDto(scenario, counts, DateTime.Now),
                Kpis = BuildKpis(results, days, riskItems, actions, plannedOrders.Count, currency, today),
                Flow = BuildFlow(results),
                Health = BuildHealth(results),
                Timeline = BuildTimeline(results.OnHand, days, today),
                Buckets = BuildBuckets(weeks),
                DemandSources = BuildSources(demandSources),
                SupplySources = BuildSources(supplySources),
                DemandCustomers = BuildCustomerDrivers(customerDemand),
                DemandWorkOrders = BuildWorkOrderDrivers(workOrderDemand, workOrderProducts),
                Groups = BuildGroups(groups, groupNames),
                RiskItems = riskItems,
                Actions = actions,
                OverdueSupplies = overdueSupplies,
                PlannedOrders = plannedOrders
            };
        }

        /// <summary>
        /// The headline numbers: counts, balances and the open-supply exposure, all folded
        /// out of totals computed earlier, plus the action counts and the first shortage date.
        /// </summary>
        private static MrpDashboardKpisDto BuildKpis(
            ResultGroupTotals results,
            List<DetailDayTotals> days,
            List<MrpDashboardRiskItemDto> riskItems,
            List<MrpDashboardActionDto> actions,
            int plannedOrders,
            string currency,
            DateTime today)
        {
            // This is lazy and is evaluated once per overdue sum. A day counts as overdue only
            // when its date is strictly before today.
            IEnumerable<DetailDayTotals> overdueDays = days.Where(d => d.Date.HasValue && d.Date.Value.Date < today);
            // This is the denominator for ApprovedPercent. Zero lines report 0 percent instead of
            // dividing by zero.
            int lines = days.Sum(d => d.Lines);
            // Min over nullable dates skips nulls and yields null when no shortage has a date.
            // This also makes DaysToFirstShortage null, and it goes negative when the first
            // shortage is already past.
            DateTime? firstShortage = riskItems.Where(r => r.State == "shortage")
                .Select(r => r.FirstShortageDate)
                .Min();

            // CoveragePercent is healthy items over planned items, rounded to one decimal. For
            // example, 45 of 60 gives 75.0. With no planned items it reports 100 rather than
            // dividing by zero. The average lead time divides in double and is null when there are
            // no shortages. ItemsExploded is every result row that is not a planned row.
            return new MrpDashboardKpisDto
            {
                ItemsPlanned = results.Planned,
                ItemsExploded = results.Rows - results.Planned,
                ItemsHealthy = results.Healthy,
                ItemsShortage = results.Shortage,
                ItemsBelowMinimum = results.BelowMinimum,
                ItemsOverMaximum = results.OverMaximum,
                CoveragePercent = results.Planned == 0
                    ? 100m
                    : Math.Round(results.Healthy * 100m / results.Planned, 1),
                ShortageQuantity = results.ShortageQuantity,
                ShortageValue = results.ShortageValue,
                StockQuantity = results.OnHand,
                StockValue = results.StockValue,
                DemandQuantity = days.Sum(d => d.Outflow),
                SupplyQuantity = days.Sum(d => d.Inflow),
                DemandLines = days.Sum(d => d.DemandLines),
                SupplyLines = days.Sum(d => d.SupplyLines),
                OverdueSupplyLines = overdueDays.Sum(d => d.SupplyLines),
                OverdueSupplyQuantity = overdueDays.Sum(d => d.SupplyInflow),
                OverdueDemandLines = overdueDays.Sum(d => d.DemandLines),
                PlannedOrders = plannedOrders,
                PurchaseActions = actions.Count(a => a.Type == "purchase"),
                ProduceActions = actions.Count(a => a.Type == "produce"),
                ExpediteActions = actions.Count(a => a.Type == "expedite"),
                ShortageItemsToBuy = results.Shortage - results.ShortageToMake,
                ShortageItemsToMake = results.ShortageToMake,
                AverageLeadTimeShortage = results.Shortage == 0
                    ? null
                    : Math.Round((decimal)((double)results.ShortageLeadTime / results.Shortage), 1),
                MaxLeadTimeShortage = results.MaxShortageLeadTime,
                FirstShortageDate = firstShortage,
                DaysToFirstShortage = firstShortage?.Date is { } shortageDate
                    ? (shortageDate - today).Days
                    : null,
                ApprovedPercent = lines == 0
                    ? 0m
                    : Math.Round(days.Sum(d => d.ApprovedLines) * 100m / lines, 1),
                Currency = currency
            };
        }

        /// <summary>
        /// Copies the role totals into the stock flow: on-hand stock, reservations, purchase
        /// and production inflows, production and sales outflows, and the resulting balance.
        /// </summary>
        private static MrpDashboardFlowDto BuildFlow(ResultGroupTotals results)
        {
            return new MrpDashboardFlowDto
            {
                OnHand = results.OnHand,
                Reservation = results.Reservation,
                PurchaseInflow = results.PurchaseInflow,
                ProductionInflow = results.ProductionInflow,
                ProductionOutflow = results.ProductionOutflow,
                SalesDemand = results.SalesDemand,
                Balance = results.Balance
            };
        }

        /// <summary>
        /// The healthy/shortage/belowMinimum/overMaximum split of the scenario's items, in
        /// that fixed order so the chart's slices never reorder between runs.
        /// </summary>
        private static List<MrpDashboardHealthSliceDto> BuildHealth(ResultGroupTotals results)
        {
            return
            [
                HealthSlice("healthy", results.Healthy, results.HealthyQuantity, results.HealthyValue),
                HealthSlice("shortage", results.Shortage, results.ShortageQuantity, results.ShortageValue),
                HealthSlice("belowMinimum", results.BelowMinimum, results.BelowMinimumQuantity, results.BelowMinimumValue),
                HealthSlice("overMaximum", results.OverMaximum, results.OverMaximumQuantity, results.OverMaximumValue)
            ];
        }

        /// <summary>
        /// Keeping the four slices in one fixed order means the chart's slices never reorder
        /// between runs.
        /// </summary>
        private static MrpDashboardHealthSliceDto HealthSlice(string state, int items, decimal quantity, decimal value) =>
            new MrpDashboardHealthSliceDto { State = state, Items = items, Quantity = quantity, Value = value };

        /// <summary>
        /// Distance from the target band: the negative balance on a shortage, the shortfall
        /// below the minimum, the excess above the maximum, and the balance otherwise.
        /// </summary>
        private static decimal DeviationQuantity(ResultRow row) =>
            HealthState(row) switch
            {
                "shortage" => -row.Balance,
                "belowMinimum" => row.MinLevel - row.Balance,
                "overMaximum" => row.Balance - row.MaxLevel,
                _ => row.Balance
            };

        /// <summary>
        /// Builds the week-by-week projection: starting from on-hand stock, each week's
        /// inflow and outflow are added and subtracted in turn to produce the projected
        /// stock at the end of that week — a horizontal timeline data point each.
        /// </summary>
        private static List<MrpDashboardWeekDto> BuildTimeline(decimal onHand, List<DetailDayTotals> days, DateTime today)
        {
            // Only dated days with flow lines count. The timeline therefore starts at the first
            // week with flow, not at today's week, so no point may have IsCurrent set.
            List<DetailDayTotals> flowDays = days.Where(d => d.Date.HasValue && d.FlowLines > 0).ToList();
            if (flowDays.Count == 0)
            {
                // With no dated flow there is no starting week, and Min over the keys would throw.
                return [];
            }

            Dictionary<DateTime, List<DetailDayTotals>> byWeek = flowDays
                .GroupBy(d => MondayOf(d.Date!.Value))
                .ToDictionary(g => g.Key, g => g.ToList());
            DateTime first = byWeek.Keys.Min();
            DateTime last = byWeek.Keys.Max();
            // This is the Monday of today's week, compared against each week start to flag the
            // current week.
            DateTime todayWeek = MondayOf(today);
            // The span in whole weeks between the first and last flow week is capped. For example,
            // with MaxTimelineWeeks = 26 and a 30-week span, last becomes first + 25 weeks, which
            // gives 26 points. Flow in later weeks is dropped and never reaches ProjectedStock.
            if ((last - first).Days / 7 >= MaxTimelineWeeks)
            {
                last = first.AddDays(7 * (MaxTimelineWeeks - 1));
            }

            decimal stock = onHand;
            List<MrpDashboardWeekDto> timeline = new List<MrpDashboardWeekDto>();
            for (DateTime week = first; week <= last; week = week.AddDays(7))
            {
                // A week inside the range that has no flow days gets an empty list, so its inflow,
                // outflow and lines are all zero.
                List<DetailDayTotals> weekDays = byWeek.GetValueOrDefault(week) ?? [];
                decimal inflow = weekDays.Sum(l => l.FlowInflow);
                decimal outflow = weekDays.Sum(l => l.FlowOutflow);
                // The stock runs cumulatively from on-hand. For example, with onHand 100, a week
                // with inflow 20 and outflow 50 gives 70. Empty weeks still get a point and carry
                // the previous stock forward.
                stock += inflow - outflow;
                timeline.Add(new MrpDashboardWeekDto
                {
                    Week = $"{ISOWeek.GetYear(week):D4}-W{ISOWeek.GetWeekOfYear(week):D2}",
                    WeekStart = week,
                    IsCurrent = week == todayWeek,
                    Demand = outflow,
                    Supply = inflow,
                    ProjectedStock = stock,
                    Lines = weekDays.Sum(l => l.FlowLines)
                });
            }
            return timeline;
        }
    }
}
