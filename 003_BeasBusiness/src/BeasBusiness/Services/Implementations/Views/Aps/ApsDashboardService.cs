/*
 * Builds a planning dashboard from a computed production schedule and, when an MRP scenario
 * exists, adds that scenario's material situation. GetDashboardAsync fetches the user's order
 * selection and the gantt schedule through IApsRepository and passes both to the static Build.
 * Build flattens every operation together with its order and position, then derives from them the
 * orders, resources, day and week series, slack bands, groups and KPIs, without any database
 * access. BuildMaterialsAsync then picks an MRP scenario, loads its summary and its uncovered
 * production demand lines, and ties those lines to scheduled work orders. It writes shortage
 * counts back onto the order objects Build returned, so it has to run after Build.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Models.Views.Aps;
using BeasBusiness.Models.Views.MrpDashboard;
using BeasBusiness.Services.Implementations.Views.MrpDashboard;
using BeasBusiness.Services.Repositories.Views;

namespace BeasBusiness.Services.Implementations.Views.Aps;

/// <summary>
/// Holds no mutable instance state, so each call computes the dashboard from scratch.
/// </summary>
public class ApsDashboardService : IApsDashboardRepository
{
    /// <summary>
    /// The near-term window runs from today inclusive to today plus seven days exclusive. The
    /// next-7-days KPIs and the per-resource near-term utilization use it. ShortagesStartingSoon
    /// uses it with &lt;=, so that count also includes day seven and starts already past.
    /// </summary>
    private const int SoonWindowDays = 7;
    /// <summary>
    /// Only the customers with the highest load hours, up to this many, are kept in the customer
    /// groups.
    /// </summary>
    private const int MaxCustomers = 10;
    /// <summary>
    /// Operations whose ResourceType equals this code are counted as ExternalOperations in the
    /// KPIs.
    /// </summary>
    private const string ExternalResource = "F";
    /// <summary>
    /// A day counts as overloaded only when its load exceeds capacity by more than this margin.
    /// With 8 capacity hours, a load of 8.005 is not overloaded and a load of 8.02 is.
    /// </summary>
    private const decimal OverloadToleranceHours = 0.01m;

    // Banding of a production order's slack (days until its delivery date,
    // measured against the plan end). Contiguous and ordered, so each order
    // lands in exactly one band.
    private static readonly (string Key, int? From, int? To)[] SlackBuckets =
    {
        ("late15", null, -15),
        ("late8", -14, -8),
        ("late1", -7, -1),
        ("tight", 0, 2),
        ("onTrack", 3, 7),
        ("buffer", 8, 14),
        ("early", 15, null),
    };

    /// <summary>
    /// Used only by the materials part, to read MRP detail lines and item master data.
    /// </summary>
    private readonly BeasDbContext beasContext;
    /// <summary>
    /// Supplies the order selection and the computed gantt schedule.
    /// </summary>
    private readonly IApsRepository apsService;
    /// <summary>
    /// Supplies the MRP scenarios, their summary and their risk items.
    /// </summary>
    private readonly IMrpDashboardRepository mrpDashboardService;

    // A scheduled operation together with the order and position it belongs to.
    private sealed record ScheduledOperation(
        ApsGanttOrderDto Order,
        ApsGanttPositionDto Position,
        ApsGanttOperationDto Operation);

    public ApsDashboardService(
        BeasDbContext beasContext,
        IApsRepository apsService,
        IMrpDashboardRepository mrpDashboardService)
    {
        this.beasContext = beasContext;
        this.apsService = apsService;
        this.mrpDashboardService = mrpDashboardService;
    }

    /// <summary>
    /// Returns null only when the selection for the scenario is null. A null gantt is replaced by
    /// an empty one, so the dashboard still builds, with zero counts.
    /// </summary>
    public async Task<ApsDashboardDto?> GetDashboardAsync(string? scenarioId, int? mrpScenarioId, CancellationToken cancellationToken)
    {
        var selection = await apsService.GetOrdersAsync(scenarioId, cancellationToken);
        if (selection is null)
        {
            return null;
        }

        var gantt = await apsService.GetGanttAsync(scenarioId, docEntries: null, cancellationToken) ?? new ApsGanttDto();
        // Taken once and passed down, so every date comparison in Build and in the materials part
        // refers to the same local day.
        var today = DateTime.Today;
        var dashboard = Build(gantt, selection, today);

        // The materials half comes from an MRP scenario; without one it stays
        // empty and the capacity part is returned on its own.
        dashboard.Materials = await BuildMaterialsAsync(mrpScenarioId, gantt, dashboard.Orders, today, cancellationToken);

        return dashboard;
    }

    /// <summary>
    /// Folds a computed schedule and the user's selection into the dashboard.
    /// Pure, for unit testing: nothing here touches the database.
    /// </summary>
    internal static ApsDashboardDto Build(ApsGanttDto gantt, List<ApsOrderDto> selection, DateTime today)
    {
        // The flattened list pairs each operation with its order and position. The KPI, resource
        // and day builders all share it, so they count the same operations.
        var operations = gantt.Orders
            .SelectMany(order => order.Positions
                .SelectMany(position => position.Operations
                    .Select(operation => new ScheduledOperation(order, position, operation))))
            .ToList();
        // Orders with the least slack come first and orders without slack come last, through
        // int.MaxValue; DocEntry breaks ties. The slack bands, groups and materials part reuse
        // these same objects.
        var orders = gantt.Orders.Select(ToOrder)
            .OrderBy(o => o.SlackDays ?? int.MaxValue)
            .ThenBy(o => o.DocEntry)
            .ToList();
        // Resources with load but no capacity come first, then by utilization descending.
        // BuildKpis takes the first entry as the bottleneck, so this ordering decides it.
        var resources = gantt.Resources.Select(resource => ToResource(resource, operations, today))
            .OrderByDescending(r => r.CapacityMissing)
            .ThenByDescending(r => r.UtilizationPercent)
            .ThenBy(r => r.ResourceId)
            .ToList();

        // Priorities groups every order, collecting null or blank priorities under the empty key,
        // and sorts by key ordinally. Customers skips orders without a customer name and keeps the
        // ones with the most load hours.
        return new ApsDashboardDto
        {
            From = gantt.From,
            To = gantt.To,
            Kpis = BuildKpis(gantt, selection, orders, resources, operations, today),
            Resources = resources,
            ResourceWeeks = BuildResourceWeeks(gantt),
            Days = BuildDays(gantt, operations),
            Weeks = BuildWeeks(gantt, orders, BuildDays(gantt, operations), today),
            Slack = BuildSlack(orders),
            Priorities = BuildGroups(orders, o => o.Priority?.Trim() ?? string.Empty)
                .OrderBy(g => g.Key, StringComparer.Ordinal)
                .ToList(),
            Customers = BuildGroups(orders.Where(o => !string.IsNullOrWhiteSpace(o.CustomerName)),
                    o => o.CustomerName!.Trim())
                .OrderByDescending(g => g.LoadHours)
                .Take(MaxCustomers)
                .ToList(),
            Orders = orders,
        };
    }

    /// <summary>
    /// Mixes two sources. Selection counts come from the user's positions, where one DocEntry can
    /// appear several times, and schedule counts come from the gantt orders. OrdersUnscheduled is
    /// therefore the number of selected DocEntries that have no gantt order.
    /// </summary>
    private static ApsDashboardKpisDto BuildKpis(
        ApsGanttDto gantt,
        List<ApsOrderDto> selection,
        List<ApsDashboardOrderDto> orders,
        List<ApsDashboardResourceDto> resources,
        List<ScheduledOperation> operations,
        DateTime today)
    {
        var soon = today.AddDays(SoonWindowDays);
        var scheduled = orders.Select(o => o.DocEntry).ToHashSet();
        var selected = selection.Select(o => o.DocEntry).ToHashSet();
        // An order counts as late by the gantt's own flag.
        var late = orders.Where(o => o.IsLate).ToList();
        // Only late orders with negative slack feed the average and maximum. An order flagged late
        // whose slack is zero or more, or missing, counts in LateOrders but not here. Slacks of -3
        // and -10 give an average of 6.5 and a maximum of 10.
        var daysLate = late
            .Where(o => o.SlackDays < 0)
            .Select(o => -o.SlackDays!.Value)
            .ToList();
        // Resource days of all resources that fall inside the near-term window, summed for the
        // next-7-days capacity and load.
        var windowDays = gantt.Resources
            .SelectMany(r => r.Days)
            .Where(d => d.Date >= today && d.Date < soon)
            .ToList();
        // The first entry of Build's ordering: a capacity-missing resource if there is one,
        // otherwise the one with the highest overall utilization.
        var bottleneck = resources.FirstOrDefault();
        // Picked separately as the resource with the highest single-day utilization; that day is
        // reported as PeakDate.
        var peak = resources.OrderByDescending(r => r.PeakUtilizationPercent).FirstOrDefault();
        var capacity = resources.Sum(r => r.CapacityHours);
        var load = resources.Sum(r => r.LoadHours);

        // OnTimePercent is 100 when there are no scheduled orders; 20 orders with 3 late give
        // 85.0. HorizonDays counts both ends, so a plan that starts and ends on the same day spans
        // 1 day. When no order has a start or an end, the nullable Min or Max gives null and
        // HorizonDays is 0.
        return new ApsDashboardKpisDto
        {
            OrdersSelected = selected.Count,
            PositionsSelected = selection.Count,
            OrdersScheduled = scheduled.Count,
            OrdersUnscheduled = selected.Count(docEntry => !scheduled.Contains(docEntry)),
            Operations = operations.Count,
            ExternalOperations = operations.Count(o => o.Operation.ResourceType == ExternalResource),
            LateOrders = late.Count,
            // A delivery is late on its own position; summing positions counts
            // several lines of the same order more than once.
            LatePositions = gantt.Orders.Sum(o => o.Positions.Count(p => p.IsLate)),
            OnTimePercent = orders.Count == 0
                ? 100
                : Math.Round((orders.Count - late.Count) * 100m / orders.Count, 1),
            AverageDaysLate = daysLate.Count == 0 ? null : Math.Round((decimal)daysLate.Average(), 1),
            MaxDaysLate = daysLate.Count == 0 ? null : daysLate.Max(),
            StartedOrders = CountDistinct(selection, o => o.Started),
            FixedOrders = CountDistinct(selection, o => o.StartFixed),
            LockedOrders = CountDistinct(selection, o => o.Locked),
            PrintedOrders = CountDistinct(selection, o => o.Printed),
            DueNext7Days = orders.Count(o => o.DeliveryDate >= today && o.DeliveryDate < soon),
            OperationsNext7Days = operations.Count(o => o.Operation.Start >= today && o.Operation.Start < soon),
            Resources = resources.Count,
            OverloadedResources = resources.Count(r => r.OverloadedDays > 0),
            OverloadedResourceDays = resources.Sum(r => r.OverloadedDays),
            CapacityHours = capacity,
            LoadHours = load,
            FreeHours = resources.Sum(r => r.FreeHours),
            OverloadHours = resources.Sum(r => r.OverloadHours),
            UtilizationPercent = Percent(load, capacity) ?? 0,
            Next7DaysCapacityHours = windowDays.Sum(d => d.CapacityHours),
            Next7DaysLoadHours = windowDays.Sum(d => d.LoadHours),
            Next7DaysUtilizationPercent = Percent(windowDays.Sum(d => d.LoadHours), windowDays.Sum(d => d.CapacityHours)) ?? 0,
            BottleneckResource = bottleneck?.ResourceId,
            BottleneckUtilizationPercent = bottleneck?.UtilizationPercent ?? 0,
            PeakResource = peak?.ResourceId,
            PeakDate = peak?.PeakDate,
            PeakUtilizationPercent = peak?.PeakUtilizationPercent ?? 0,
            PlanStart = orders.Min(o => o.Start),
            PlanEnd = orders.Max(o => o.End),
            HorizonDays = orders.Min(o => o.Start) is { } start && orders.Max(o => o.End) is { } end
                ? (end.Date - start.Date).Days + 1
                : 0,
        };
    }

    /// <summary>
    /// Counts distinct DocEntries among the flagged positions, so an order with two flagged
    /// positions counts once.
    /// </summary>
    private static int CountDistinct(List<ApsOrderDto> selection, Func<ApsOrderDto, bool> flag)
        => selection.Where(flag).Select(o => o.DocEntry).Distinct().Count();

    /// <summary>
    /// Slack is the smallest per-position gap, in whole days, between the delivery date and the
    /// later of the actual and planned end. The tightest position therefore decides: positions with
    /// slack 5 and -2 give -2. Only when no position has both dates does slack fall back to the
    /// order's delivery date minus its end, and otherwise it stays null.
    /// </summary>
    private static ApsDashboardOrderDto ToOrder(ApsGanttOrderDto order)
    {
        var slack = order.Positions
            .Select(p => (End: Later(p.End, p.PlannedEnd), p.DeliveryDate))
            .Where(p => p.End is not null && p.DeliveryDate is not null)
            .Select(p => (p.DeliveryDate!.Value.Date - p.End!.Value.Date).Days)
            .ToList();
        // The order's own delivery date wins; otherwise the earliest position delivery date is
        // used, or null when no position has one.
        var deliveryDate = order.DeliveryDate ?? order.Positions.Min(p => p.DeliveryDate);
        // The position whose item matches the order's item supplies the item name, and also the
        // item code when the order has none. Otherwise the first position is used.
        var mainPosition = order.Positions.FirstOrDefault(p => p.ItemCode == order.ItemCode)
                           ?? order.Positions.FirstOrDefault();

        // Load sums all operation minutes before converting, so 90 and 45 minutes give 2.25 hours.
        // Fixed is set when any operation of any position is fixed.
        return new ApsDashboardOrderDto
        {
            DocEntry = order.DocEntry,
            SalesOrder = order.SalesOrder,
            CustomerName = order.CustomerName,
            ItemCode = order.ItemCode ?? mainPosition?.ItemCode,
            ItemName = mainPosition?.ItemName,
            Priority = order.Priority,
            DeliveryDate = deliveryDate,
            Start = order.Start,
            End = order.End,
            SlackDays = slack.Count > 0
                ? slack.Min()
                : deliveryDate is { } delivery && order.End is { } end
                    ? (delivery.Date - end.Date).Days
                    : null,
            IsLate = order.IsLate,
            Positions = order.Positions.Count,
            Operations = order.Positions.Sum(p => p.Operations.Count),
            LoadHours = Hours(order.Positions.SelectMany(p => p.Operations).Sum(o => o.DurationMinutes ?? 0)),
            Fixed = order.Positions.Any(p => p.Operations.Any(o => o.Fixed)),
        };
    }

    /// <summary>
    /// Totals come from the resource's own day rows. Operation and order counts come from scheduled
    /// operations matched by resource id, compared trimmed and upper-cased, so " m1" and "M1"
    /// match.
    /// </summary>
    private static ApsDashboardResourceDto ToResource(
        ApsResourceLoadDto resource,
        List<ScheduledOperation> operations,
        DateTime today)
    {
        var soon = today.AddDays(SoonWindowDays);
        var key = NormalizeResource(resource.ResourceId);
        var overloaded = resource.Days.Where(IsOverloaded).ToList();
        // The peak day has the highest load-to-capacity ratio. Zero-capacity days are skipped so
        // the division has a positive divisor, and ties go to the earliest date. With no
        // positive-capacity day the peak is null and PeakUtilizationPercent is 0.
        var peak = resource.Days
            .Where(d => d.CapacityHours > 0)
            .OrderByDescending(d => d.LoadHours / d.CapacityHours)
            .ThenBy(d => d.Date)
            .FirstOrDefault();
        var nearTerm = resource.Days.Where(d => d.Date >= today && d.Date < soon).ToList();
        // Operations without a resource id are excluded before normalizing.
        var scheduled = operations.Where(o => o.Operation.ResourceId is not null
                                              && NormalizeResource(o.Operation.ResourceId) == key)
            .ToList();
        var capacity = resource.Days.Sum(d => d.CapacityHours);
        var load = resource.Days.Sum(d => d.LoadHours);

        // FreeHours and OverloadHours are summed per day, so a resource that is free one day and
        // overloaded the next shows both instead of netting them. With load but no capacity,
        // Percent gives null and UtilizationPercent becomes 0 while CapacityMissing is set. The
        // cast to DateTime? makes Min yield null when there are no overloaded days.
        return new ApsDashboardResourceDto
        {
            ResourceId = resource.ResourceId,
            Description = resource.Description,
            CapacityHours = capacity,
            LoadHours = load,
            FreeHours = resource.Days.Sum(d => Math.Max(0, d.CapacityHours - d.LoadHours)),
            OverloadHours = resource.Days.Sum(d => Math.Max(0, d.LoadHours - d.CapacityHours)),
            UtilizationPercent = Percent(load, capacity) ?? 0,
            CapacityMissing = load > 0 && capacity <= 0,
            PeakUtilizationPercent = peak is null ? 0 : Percent(peak.LoadHours, peak.CapacityHours) ?? 0,
            PeakDate = peak?.Date,
            OverloadedDays = overloaded.Count,
            FirstOverloadDate = overloaded.Min(d => (DateTime?)d.Date),
            Next7DaysUtilizationPercent = Percent(nearTerm.Sum(d => d.LoadHours), nearTerm.Sum(d => d.CapacityHours)) ?? 0,
            Operations = scheduled.Count,
            Orders = scheduled.Select(o => o.Order.DocEntry).Distinct().Count(),
        };
    }

    /// <summary>
    /// Produces one row per date found in any resource's days, summed over all resources. Working
    /// percent is taken from the calendar and is 100 when the calendar has no entry for that date.
    /// OperationsStarting counts operations whose start falls on that date.
    /// </summary>
    private static List<ApsDashboardDayDto> BuildDays(ApsGanttDto gantt, List<ScheduledOperation> operations)
    {
        // Grouping by date before ToDictionary tolerates repeated calendar dates; the first entry
        // wins.
        var workingPercent = gantt.Calendar
            .GroupBy(d => d.Date.Date).ToDictionary(g => g.Key, g => g.First().WorkingPercent);
        // Operations without a start date are not counted for any day.
        var starting = operations.Where(o => o.Operation.Start is not null)
            .GroupBy(o => o.Operation.Start!.Value.Date).ToDictionary(g => g.Key, g => g.Count());

        return gantt.Resources.SelectMany(r => r.Days).GroupBy(d => d.Date.Date)
            .OrderBy(g => g.Key)
            .Select(g => new ApsDashboardDayDto
            {
                Date = g.Key,
                WorkingPercent = workingPercent.GetValueOrDefault(g.Key, 100),
                CapacityHours = g.Sum(d => d.CapacityHours),
                LoadHours = g.Sum(d => d.LoadHours),
                OverloadedResources = g.Count(IsOverloaded),
                OperationsStarting = starting.GetValueOrDefault(g.Key),
            })
            .ToList();
    }

    /// <summary>
    /// Produces one row per resource and per Monday-based week in which it has days.
    /// UtilizationPercent stays null for a week with no capacity, unlike the resource-level
    /// figures, which fall back to 0.
    /// </summary>
    private static List<ApsDashboardResourceWeekDto> BuildResourceWeeks(ApsGanttDto gantt)
    {
        return gantt.Resources
            .SelectMany(resource => resource.Days
                .GroupBy(d => MondayOf(d.Date))
                .Select(week =>
                {
                    var capacity = week.Sum(d => d.CapacityHours);
                    var load = week.Sum(d => d.LoadHours);
                    return new ApsDashboardResourceWeekDto
                    {
                        ResourceId = resource.ResourceId,
                        Week = WeekLabel(week.Key),
                        WeekStart = week.Key,
                        CapacityHours = capacity,
                        LoadHours = load,
                        UtilizationPercent = Percent(load, capacity),
                    };
                }))
            .OrderBy(w => w.WeekStart).ThenBy(w => w.ResourceId)
            .ToList();
    }

    /// <summary>
    /// Returns no weeks when the gantt lacks From or To. Otherwise it walks Monday-aligned weeks
    /// from the week containing From while the Monday is not after To, so the last week is the one
    /// containing To.
    /// </summary>
    private static List<ApsDashboardWeekDto> BuildWeeks(
        ApsGanttDto gantt,
        List<ApsDashboardOrderDto> orders,
        List<ApsDashboardDayDto> days,
        DateTime today)
    {
        if (gantt.From is null || gantt.To is null)
        {
            return new List<ApsDashboardWeekDto>();
        }

        // Deliveries are counted per position that has a delivery date, using each position's own
        // late flag; starts and finishes are counted per order.
        var positions = gantt.Orders.SelectMany(o => o.Positions).Where(p => p.DeliveryDate is not null).ToList();

        var currentWeek = MondayOf(today);
        var weeks = new List<ApsDashboardWeekDto>();
        for (var week = MondayOf(gantt.From.Value); week <= gantt.To.Value; week = week.AddDays(7))
        {
            var next = week.AddDays(7);
            // Half-open range: a date on the next Monday belongs to the next week, and a null date
            // never matches.
            bool InWeek(DateTime? date) => date is not null && date >= week && date < next;
            var weekOrders = positions.Where(p => InWeek(p.DeliveryDate)).ToList();
            var weekDays = days.Where(d => InWeek(d.Date)).ToList();
            weeks.Add(new ApsDashboardWeekDto
            {
                Week = WeekLabel(week),
                WeekStart = week,
                IsCurrent = week == currentWeek,
                OnTimeDeliveries = weekOrders.Count(p => !p.IsLate),
                LateDeliveries = weekOrders.Count(p => p.IsLate),
                OrdersStarting = orders.Count(o => InWeek(o.Start)),
                OrdersFinishing = orders.Count(o => InWeek(o.End)),
                CapacityHours = weekDays.Sum(d => d.CapacityHours),
                LoadHours = weekDays.Sum(d => d.LoadHours),
            });
        }

        return weeks;
    }

    /// <summary>
    /// Orders without slack are left out of every band. Band bounds are inclusive on both ends, and
    /// null means unbounded: slack -8 lands in late8, 2 in tight and 20 in early.
    /// </summary>
    private static List<ApsDashboardSlackBucketDto> BuildSlack(List<ApsDashboardOrderDto> orders)
    {
        var slack = orders.Where(o => o.SlackDays is not null).Select(o => o.SlackDays!.Value).ToList();

        return SlackBuckets.Select(bucket => new ApsDashboardSlackBucketDto
        {
            Key = bucket.Key,
            From = bucket.From,
            To = bucket.To,
            Orders = slack.Count(days => (bucket.From is null || days >= bucket.From)
                                         && (bucket.To is null || days <= bucket.To)),
        }).ToList();
    }

    /// <summary>
    /// Groups orders by the given key and sums their already rounded load hours. Ordering and any
    /// limit are left to the caller.
    /// </summary>
    private static IEnumerable<ApsDashboardGroupDto> BuildGroups(
        IEnumerable<ApsDashboardOrderDto> orders,
        Func<ApsDashboardOrderDto, string> key)
    {
        return orders.GroupBy(key).Select(g => new ApsDashboardGroupDto
        {
            Key = g.Key,
            Orders = g.Count(),
            LateOrders = g.Count(o => o.IsLate),
            LoadHours = g.Sum(o => o.LoadHours),
        });
    }

    private static bool IsOverloaded(ApsResourceDayDto day)
        => day.LoadHours > day.CapacityHours + OverloadToleranceHours;

    /// <summary>
    /// Returns null, not zero, when the whole is zero or negative, so each caller chooses its
    /// fallback. 30 of 40 hours gives 75.0, and 1 of 3 gives 33.3.
    /// </summary>
    private static decimal? Percent(decimal part, decimal whole)
        => whole > 0 ? Math.Round(part * 100m / whole, 1) : null;

    /// <summary>
    /// Returns the later of two optional dates, whichever one is present when only one is, and null
    /// when both are missing.
    /// </summary>
    private static DateTime? Later(DateTime? a, DateTime? b)
        => a is null ? b : b is null ? a : a > b ? a : b;

    /// <summary>
    /// Minutes to hours, rounded to two decimals.
    /// </summary>
    private static decimal Hours(int minutes) => Math.Round(minutes / 60m, 2);

    /// <summary>
    /// Drops the time of day and steps back to the Monday of the date's week.
    /// </summary>
    private static DateTime MondayOf(DateTime date)
    {
        var weekday = (int)date.DayOfWeek;
        // DayOfWeek numbers Sunday as 0, so Sunday steps back six days and any other day steps
        // back its number minus one; Wednesday, 3, steps back 2.
        var offset = (weekday + (weekday == 0 ? 6 : -1)) % 7;
        return date.Date.AddDays(-offset);
    }

    /// <summary>
    /// Uses the ISO week-numbering year, so a late-December Monday can be labelled week 01 of the
    /// following year. Year and week are padded to four and two digits.
    /// </summary>
    private static string WeekLabel(DateTime monday)
        => $"{(global::System.Globalization.ISOWeek.GetYear(monday)):D4}-W{(global::System.Globalization.ISOWeek.GetWeekOfYear(monday)):D2}";

    /// <summary>
    /// Resource ids are compared in this trimmed, upper-cased form, so padding and case differences
    /// do not split one resource into two.
    /// </summary>
    private static string NormalizeResource(string code) => code.Trim().ToUpperInvariant();

    /// <summary>
    /// Returns null when no MRP scenario exists or the chosen one has no summary. Otherwise it sets
    /// ShortComponents and FirstShortageDate on each affected order. Those order objects are
    /// already in the dashboard, so the order list carries these values too.
    /// </summary>
    private async Task<ApsDashboardMaterialsDto?> BuildMaterialsAsync(int? mrpScenarioId, ApsGanttDto gantt,
        List<ApsDashboardOrderDto> orders, DateTime today, CancellationToken cancellationToken)
    {
        var scenarios = await mrpDashboardService.GetScenariosAsync(cancellationToken);
        // A null id, or an id that matches no scenario, falls back to DefaultMrpScenario.
        var scenario = scenarios.FirstOrDefault(s => s.Id == mrpScenarioId) ?? DefaultMrpScenario(scenarios);
        if (scenario is null)
        {
            // There is no MRP scenario: no material situation to show, but
            // the capacity plan stands on its own.
            return null;
        }

        var summary = await mrpDashboardService.GetSummaryAsync(scenario.Id, cancellationToken);
        if (summary is null)
        {
            return null;
        }

        // Component needs come from the MRP detail of the same scenario; each
        // line names the production work order it feeds.
        var demand = await LoadShortComponentDemandAsync(scenario.Id, cancellationToken);
        // Names and units are looked up only for components that appear in the demand lines.
        var items = await LoadItemNamesAsync(demand.Select(d => d.ItemCode).ToList(), cancellationToken);
        var shortages = BuildComponentShortages(gantt, demand, items, today);
        // Orders with no entry in this map keep their ShortComponents and FirstShortageDate
        // untouched.
        var shortagesByOrder = shortages.GroupBy(s => s.DocEntry).ToDictionary(g => g.Key, g => g.ToList());
        foreach (var order in orders)
        {
            if (shortagesByOrder.TryGetValue(order.DocEntry, out var lines))
            {
                // Distinct component codes, so two lines for the same component count once. Min
                // skips null need dates and is null only when every line lacks one.
                order.ShortComponents = lines.Select(l => l.ComponentCode).Distinct().Count();
                order.FirstShortageDate = lines.Min(l => l.NeedDate);
            }
        }

        // An order counts as material-ready when ShortComponents is zero, so the with-shortage and
        // ready counts add up to the order count; 8 orders with 2 short give 75.0 percent ready.
        var ordersReady = orders.Count(o => o.ShortComponents == 0);
        // The shortage horizon uses every risk item, while RiskItems keeps only the first
        // MaxRiskItems in the order the summary gives them.
        return new ApsDashboardMaterialsDto
        {
            Scenario = summary.Scenario,
            Kpis = summary.Kpis,
            Scenarios = scenarios,
            Health = summary.Health,
            Timeline = summary.Timeline,
            ShortageHorizon = BuildShortageHorizon(summary.RiskItems, today),
            RiskItems = summary.RiskItems.Take(MaxRiskItems).ToList(),
            ComponentShortages = shortages,
            OrdersWithShortage = orders.Count - ordersReady,
            OrdersMaterialReady = ordersReady,
            MaterialReadyPercent = orders.Count == 0
                ? 100
                : Math.Round(ordersReady * 100m / orders.Count, 1),
            ShortComponents = shortages.Select(s => s.ComponentCode).Distinct().Count(),
            ShortagesStartingSoon = shortages.Count(s => s.DaysToStart <= SoonWindowDays),
        };
    }

    /// <summary>
    /// Number of weeks in the shortage horizon, the current week included.
    /// </summary>
    private const int ShortageHorizonWeeks = 12;

    /// <summary>
    /// Picks the scenario the dashboard reports on: among those that planned
    /// any item, the one calculated most recently. When none did, the first
    /// scenario is used.
    /// </summary>
    internal static MrpDashboardScenarioDto? DefaultMrpScenario(List<MrpDashboardScenarioDto> scenarios)
        => scenarios
               .Where(s => s.ItemsPlanned > 0)
               .OrderByDescending(s => s.LastCalculation ?? DateTime.MinValue)
               .FirstOrDefault()
           ?? scenarios.FirstOrDefault();

    /// <summary>
    /// The database query keeps only lines of the scenario with a negative balance and a positive
    /// production outflow. The Art and TableRef checks run afterwards in memory, on trimmed values.
    /// A null outflow or balance becomes 0.
    /// </summary>
    private async Task<List<ComponentDemandRow>> LoadShortComponentDemandAsync(int scenarioId,
        CancellationToken cancellationToken)
    {
        // Art and TableRef values a demand line must carry, compared after trimming.
        const string Production = "S";
        const string TableRef = "BEAS_FTSTL";
        var rows = await beasContext.MrpDetails.AsNoTracking()
            .Where(d => d.ScenarioId == scenarioId && d.Balance < 0 && d.ProductionOutflow > 0)
            .Select(d => new
            {
                d.ItemCode, d.Art, d.TableRef, d.Name, d.Date,
                d.ProductionOutflow, d.Balance,
            })
            .ToListAsync(cancellationToken);
        // Item codes are trimmed so they match the trimmed keys built in LoadItemNamesAsync.
        return rows
            .Where(d => d.Art?.Trim() == Production && d.TableRef?.Trim() == TableRef)
            .Select(d => new ComponentDemandRow(
                d.ItemCode.Trim(),
                d.Name?.Trim(),
                d.Date,
                d.ProductionOutflow ?? 0,
                d.Balance ?? 0))
            .ToList();
    }

    /// <summary>
    /// Returns an empty map without querying when there are no codes. Otherwise it loads the
    /// matching items keyed by trimmed code.
    /// </summary>
    private async Task<Dictionary<string, (string? Name, string? Uom)>> LoadItemNamesAsync(
        IEnumerable<string> itemCodes, CancellationToken cancellationToken)
    {
        var codes = itemCodes.Distinct().ToList();
        if (codes.Count == 0)
        {
            return new Dictionary<string, (string?, string?)>();
        }

        var rows = await beasContext.Items.AsNoTracking()
            .Where(i => codes.Contains(i.ItemCode))
            .Select(i => new { i.ItemCode, i.ItemName, i.InventoryUoMCode })
            .ToListAsync(cancellationToken);
        // Grouping by trimmed code keeps two stored codes that trim to the same key from colliding
        // in ToDictionary; the first row wins.
        return rows.GroupBy(i => i.ItemCode.Trim())
            .ToDictionary(g => g.Key, g => (g.First().ItemName, g.First().InventoryUoMCode));
    }

    // One MRP demand line, reduced to what the dashboard needs: the component
    // it is about, where it falls and what is uncovered of it.
    private sealed record ComponentDemandRow(
        string ItemCode, string? Name, DateTime? Date, decimal Outflow, decimal Balance);

    /// <summary>
    /// Ties each shortfall back to the production work order that needs it,
    /// as parsed from the demand line's name, restricted to orders the
    /// computation actually scheduled.
    /// </summary>
    private static List<ApsDashboardComponentShortageDto> BuildComponentShortages(
        ApsGanttDto gantt,
        List<ComponentDemandRow> demand,
        Dictionary<string, (string? Name, string? Uom)> items,
        DateTime today)
    {
        // Lookup of scheduled orders by DocEntry; demand that points at an order not in the
        // schedule is dropped.
        var scheduled = gantt.Orders.ToDictionary(o => o.DocEntry);
        var lines = new List<ApsDashboardComponentShortageDto>();

        foreach (var row in demand)
        {
            // ParseWorkOrder yields the DocEntry and position from the line's name. Lines whose
            // name yields nothing, or whose order is not scheduled, are skipped.
            var workOrder = MrpDashboardService.ParseWorkOrder(row.Name);
            if (workOrder is null || !scheduled.TryGetValue(workOrder.Value.DocEntry, out var order))
            {
                continue;
            }

            // When the named position is not found, the earliest start is searched across all
            // operations of the order.
            var position = order.Positions.FirstOrDefault(p => p.LineNumber == workOrder.Value.Position);
            var operations = position?.Operations
                             ?? order.Positions.SelectMany(p => p.Operations).ToList();
            var first = operations.Where(o => o.Start is not null).OrderBy(o => o.Start).FirstOrDefault();
            // Uses the earliest operation start, falling back to the position's start and then the
            // order's start.
            var operationStart = first?.Start ?? position?.Start ?? order.Start;
            var item = items.GetValueOrDefault(row.ItemCode);

            // The shortage is the outflow capped by the uncovered balance: outflow 50 with balance
            // -20 gives 20, and with balance -80 it gives 50. DaysToStart is negative when the
            // operation starts before today.
            lines.Add(new ApsDashboardComponentShortageDto
            {
                DocEntry = order.DocEntry,
                LineNumber = workOrder.Value.Position,
                ProductCode = position?.ItemCode ?? order.ItemCode,
                CustomerName = order.CustomerName,
                ComponentCode = row.ItemCode,
                ComponentName = item.Name,
                Uom = item.Uom,
                RequiredQuantity = row.Outflow,
                ShortageQuantity = Math.Min(row.Outflow, -row.Balance),
                NeedDate = row.Date,
                OperationStart = operationStart,
                DaysToStart = operationStart is null ? null : (operationStart.Value.Date - today).Days,
                FirstResource = first?.ResourceId,
                OrderIsLate = order.IsLate,
            });
        }

        // Lines with the earliest operation start come first and lines without a start come last;
        // larger shortages break ties.
        return lines
            .OrderBy(s => s.OperationStart ?? DateTime.MaxValue)
            .ThenByDescending(s => s.ShortageQuantity)
            .ToList();
    }

    /// <summary>
    /// The next 12 weeks from the current one: items in shortage and items
    /// below minimum, counted in the week of their first shortage (or their
    /// requirement date). Earlier dates fall into the current week, later
    /// ones into the last.
    /// </summary>
    internal static List<ApsDashboardShortageWeekDto> BuildShortageHorizon(
        List<MrpDashboardRiskItemDto> riskItems,
        DateTime today)
    {
        // Items dated before the current week are counted in it, and items dated after the last
        // week are counted in the last one. Items with neither date fall back to today and so land
        // in the current week.
        var currentWeek = MondayOf(today);
        // (12 - 1) * 7 = 77 days after the current Monday is the Monday of the twelfth week.
        var lastWeek = currentWeek.AddDays((ShortageHorizonWeeks - 1) * 7);
        var dated = riskItems
            .Where(r => r.State is "shortage" or "belowMinimum")
            .Select(r =>
            {
                var date = MondayOf(r.FirstShortageDate ?? r.RequirementDate ?? today);
                return (r.State,
                    Week: date < currentWeek ? currentWeek : date > lastWeek ? lastWeek : date);
            })
            .ToList();

        // Always yields exactly twelve entries, one per Monday, including weeks with no items.
        return Enumerable.Range(0, ShortageHorizonWeeks)
            .Select(i => currentWeek.AddDays(i * 7))
            .Select(week => new ApsDashboardShortageWeekDto
            {
                Week = WeekLabel(week),
                WeekStart = week,
                IsCurrent = week == currentWeek,
                ShortageItems = dated.Count(d => d.Week == week && d.State == "shortage"),
                BelowMinimumItems = dated.Count(d => d.Week == week && d.State == "belowMinimum"),
            })
            .ToList();
    }

    /// <summary>
    /// Upper bound on the risk items copied into the materials part.
    /// </summary>
    private const int MaxRiskItems = 100;
}
