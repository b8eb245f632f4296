/*
 * Reads work-order positions chosen by a stored scenario's filters and returns them either as a
 * flat order list or as Gantt data with planning rows, links, the factory calendar and daily
 * capacity and load per resource. Both public methods look the scenario up first and return null
 * when it is missing, and both reuse one composed query of filtered positions. The Gantt path
 * loads the live planning rows of those orders and derives a date range from them. It then loads
 * resources, calendar, order details, links and loads, each as a separate no-tracking query keyed
 * by document entry. Resource codes are matched after trimming and upper-casing, and allocation
 * minutes are spread over days in proportion to capacity.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.ApsScenario;
using BeasBusiness.Models.Views.Aps;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanning;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Views;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Aps;

/// <summary>
/// Holds no state besides the injected context, so every call queries afresh.
/// </summary>
public class ApsService : IApsRepository
{
    private readonly BeasDbContext beasContext;

    //Technische Felder von BEAS: "J" = ja, "" = Live-Plan (Planungs-Id) bzw. keine Einschränkung
    private const string Yes = "J";
    /// <summary>
    /// PlannedFilter is compared against these two values only; any other value leaves planned and
    /// unplanned orders both visible.
    /// </summary>
    private const string OnlyUnplanned = "J";
    private const string OnlyPlanned = "O";
    /// <summary>
    /// Planning and link rows are read only when their planning id equals this value.
    /// </summary>
    private const string LivePlan = "";

    //Ressourcentyp der Planungszeilen: 'L' Lieferzeile, 'F' externe Ressource, 'A' Arbeitsplatz
    private const string DeliveryRow = "L";
    /// <summary>
    /// Only this type keeps its own code in the Gantt output; every other non-delivery type is
    /// reported as "R".
    /// </summary>
    private const string ExternalResource = "F";
    /// <summary>
    /// Only allocation rows of this type count towards resource load.
    /// </summary>
    private const string WorkCenterAllocation = "A";
    /// <summary>
    /// Resource calendar rows of this type supply per-day capacity that overrides the resource's
    /// base value.
    /// </summary>
    private const string ResourceCalendarRow = "";

    //Planhorizont = Planspanne des Zeitfensters plus Puffer, damit der Plan lesbar bleibt
    private const int DaysBeforeFirstStart = 1;
    /// <summary>
    /// Example: planning rows spanning day 10 to day 20 give a Gantt range from day 9 to day 23.
    /// </summary>
    private const int DaysAfterLastEnd = 3;
    /// <summary>
    /// Caps the range so that far-off rows cannot make the calendar and the per-day load lists grow
    /// without bound; the end is cut to the start plus 400 days.
    /// </summary>
    private const int MaxRangeDays = 400;

    public ApsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Returns null only when no scenario matches the id; an existing scenario whose filters match
    /// nothing yields an empty list.
    /// </summary>
    public async Task<List<ApsOrderDto>?> GetOrdersAsync(string scenarioId, CancellationToken cancellationToken)
    {
        var scenario = await FindScenarioAsync(scenarioId, cancellationToken);
        if (scenario == null)
        {
            return null;
        }

        // The projection runs in the database, ordered by document entry and then line.
        var orders = await SelectScenarioPositions(scenario)
            .OrderBy(p => p.DocEntry).ThenBy(p => p.LineNumber)
            .Select(p => new ApsOrderDto
            {
                DocEntry = p.DocEntry,
                LineNumber = p.LineNumber,
                SalesOrder = p.Header.SalesOrder,
                Type = p.Header.Type,
                CustomerName = p.Header.CustomerName,
                ItemCode = p.ItemCode,
                ItemName = p.ItemName,
                Version = p.Version,
                Quantity = p.QuantityPlanned,
                UnitOfMeasure = p.UnitOfMeasureCode,
                WarehouseCode = p.WarehouseCode,
                Priority = p.Header.PriorityId,
                StartDate = p.StartDate,
                EndDate = p.EndDate,
                DeliveryDate = p.DeliveryDate,
                Locked = p.Header.Locked,
                Planned = (p.Header.ApsStatus ?? 0) == 1,
                Printed = p.PrintFlag == Yes,
                Started = (p.Header.ReceiptCount ?? 0) > 0,
                StartFixed = p.StartDateFixed == Yes
            })
            .ToListAsync(cancellationToken);

        foreach (var order in orders)
        {
            // IsLate is set in memory afterwards because it calls a static helper that the query
            // cannot translate.
            order.IsLate = IsPastDelivery(order.EndDate, order.DeliveryDate);
        }

        return orders;
    }

    /// <summary>
    /// The stored id is trimmed before comparison, so padded ids still match; the argument is not
    /// trimmed, so leading or trailing spaces in it find nothing.
    /// </summary>
    private Task<ApsScenarioDB?> FindScenarioAsync(string scenarioId, CancellationToken cancellationToken)
    {
        return beasContext.ApsScenarios.AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id.Trim() == scenarioId, cancellationToken);
    }

    /// <summary>
    /// Baut die Auswahl-Kriterien des Szenarios (Erfassungs-/Planungszeitfenster)
    /// als Anfrage über Position und Plankopf auf.
    /// </summary>
    private IQueryable<WorkOrderPositionDB> SelectScenarioPositions(ApsScenarioDB scenario)
    {
        // Base filter: positions in disposition that are open, with an open header that is not
        // overhead, not invisible and has time calculation set; null flags count as 0.
        var positions = beasContext.WorkOrdersPositions.AsNoTracking()
            .Where(p => p.Header != null && p.Stage == PositionStage.InDisposition &&
                        p.Closed == false && p.Header.Closed == false &&
                        (p.Header.Overhead ?? 0) == 0 &&
                        (p.Header.TimeCalculate ?? 0) == 1 &&
                        (p.Header.Unvisible ?? 0) == 0);

        // Each enabled option narrows the query with a further AND condition; nothing runs until a
        // caller materialises the result.
        if (scenario.HidePrinted == Yes)
        {
            // A position is hidden when either it or its header is printed; null print flags count
            // as not printed.
            positions = positions.Where(p => (p.PrintFlag ?? "") != Yes && (p.Header.PrintFlag ?? "") != Yes);
        }

        if (scenario.HideLocked == Yes)
        {
            // Locked headers stay visible when their planning-order flag is 1.
            positions = positions.Where(p => p.Header.Locked == false || (p.Header.PlanningOrder ?? 0) == 1);
        }

        if (scenario.HideStarted == Yes)
        {
            // Both the receipt counter and the absence of any time receipt row for the document
            // are required.
            positions = positions.Where(p => (p.Header.ReceiptCount ?? 0) == 0 &&
                !beasContext.WorkOrderTimeReceipts.Any(r => r.DocEntry == p.DocEntry));
        }

        // With OnlyUnplanned only status 0 (or null) remains; with OnlyPlanned only status 1
        // remains.
        if (scenario.PlannedFilter == OnlyUnplanned)
        {
            positions = positions.Where(p => (p.Header.ApsStatus ?? 0) == 0);
        }
        else if (scenario.PlannedFilter == OnlyPlanned)
        {
            positions = positions.Where(p => (p.Header.ApsStatus ?? 0) == 1);
        }

        if (!string.IsNullOrWhiteSpace(scenario.Project))
        {
            var project = scenario.Project.Trim();
            // The position's project takes precedence over the header's project. Only the scenario
            // value is trimmed.
            positions = positions.Where(p => (p.Project ?? p.Header.Project) == project);
        }

        //Planungszeitfenster: nur Aufträge, deren (geplanter) Start im Fenster liegt.
        if ((scenario.StartWindowDays ?? 0) != 0)
        {
            // The window reaches back one year. With 14 days on day D, starts from D minus one
            // year up to D+14 at 23:59 are kept.
            var windowStart = DateTime.Today.AddYears(-1);
            var windowEnd = EndOfDay(DateTime.Today.AddDays((double)scenario.StartWindowDays!));
            // The current time is captured once, so the query receives a single value for it.
            var now = DateTime.Now;
            // The planned start is preferred over the start. An order with neither is compared
            // against the current time for both bounds.
            positions = positions.Where(p => (p.StartDatePlanned ?? p.StartDate ?? now) >= windowStart &&
                                             (p.StartDatePlanned ?? p.StartDate ?? now) <= windowEnd);
        }

        //Lieferzeitfenster: Aufträge, deren Liefertermin im Fenster liegt.
        if ((scenario.DeliveryWindowDays ?? 0) > 0)
        {
            // Only positive widths enable this filter. A null delivery date fails both
            // comparisons, so such positions are dropped.
            var windowStart = DateTime.Today.AddYears(-1);
            var windowEnd = EndOfDay(DateTime.Today.AddDays((double)scenario.DeliveryWindowDays!));
            positions = positions.Where(p => p.DeliveryDate >= windowStart && p.DeliveryDate <= windowEnd);
        }

        // An empty or blank list applies no filter.
        var priorities = ParseList(scenario.FilterPriorities);
        if (priorities.Count > 0)
        {
            positions = positions.Where(p => p.Header.PriorityId != null && priorities.Contains(p.Header.PriorityId));
        }

        var workOrderTypes = ParseList(scenario.FilterWorkOrderTypes);
        if (workOrderTypes.Count > 0)
        {
            positions = positions.Where(p => p.Header.Type != null && workOrderTypes.Contains(p.Header.Type));
        }

        // Entries that are not integers are dropped, so a list with only invalid entries applies
        // no filter at all.
        var branches = ParseIntegers(scenario.FilterBranches);
        if (branches.Count > 0)
        {
            positions = positions.Where(p => p.BranchId != null && branches.Contains((int)p.BranchId));
        }

        // Values outside the short range are discarded before the cast so that they cannot wrap
        // around.
        var itemGroups = ParseIntegers(scenario.FilterItemGroups)
            .Where(g => g is >= short.MinValue and <= short.MaxValue)
            .Select(g => (short)g)
            .ToList();
        if (itemGroups.Count > 0)
        {
            // The item group comes from the item master, matched by item code in a correlated
            // subquery.
            positions = positions.Where(p => beasContext.Items.Any(i => i.ItemCode == p.ItemCode &&
                i.ItemsGroupCode != null && itemGroups.Contains((short)i.ItemsGroupCode)));
        }

        return positions;
    }

    /// <summary>
    /// Compares calendar days only: an end at 23:00 on the delivery day is not late, but 00:10 on
    /// the next day is. A null on either side returns false.
    /// </summary>
    internal static bool IsPastDelivery(DateTime? end, DateTime? deliveryDate)
    {
        return end != null && deliveryDate != null && end.Value.Date > deliveryDate.Value.Date;
    }

    /// <summary>
    /// Returns 23:59:00 of the given day, for example day 5 at 14:30 becomes day 5 at 23:59:00, so
    /// the last minute's seconds fall outside.
    /// </summary>
    private static DateTime EndOfDay(DateTime date)
    {
        return date.Date.AddDays(1).AddMinutes(-1);
    }

    /// <summary>
    /// Splits on commas, trims spaces and quote characters, then removes blanks and exact
    /// duplicates; for example " 'A', "B" ,A," gives A and B. The comparison is case-sensitive.
    /// </summary>
    internal static List<string> ParseList(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return [];
        }

        return value.Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(v => v.Trim().Trim('\'', '"').Trim())
            .Where(v => v.Length > 0)
            .Distinct()
            .ToList();
    }

    private static List<int> ParseIntegers(string? value)
    {
        // For example "1, x, 3" gives 1 and 3; entries that fail to parse are skipped silently.
        return ParseList(value).Select(v => (int?)(int.TryParse(v, out var number) ? number : null))
            .Where(n => n != null).Select(n => (int)n!).ToList();
    }

    /// <summary>
    /// Returns null for an unknown scenario and an empty Gantt when no live planning rows exist. A
    /// null or empty docEntries means all scenario orders; otherwise the result is the intersection
    /// with them.
    /// </summary>
    public async Task<ApsGanttDto?> GetGanttAsync(string scenarioId, IReadOnlyCollection<int>? docEntries,
        CancellationToken cancellationToken)
    {
        var scenario = await FindScenarioAsync(scenarioId, cancellationToken);
        if (scenario == null)
        {
            return null;
        }

        // The selection stays an IQueryable, so the filters are sent to the database as a subquery
        // of the planning query.
        var selected = SelectScenarioPositions(scenario)
            .Select(p => p.DocEntry);
        if (docEntries != null && docEntries.Count > 0)
        {
            var requested = docEntries.Distinct().ToList();
            selected = selected.Where(docEntry => requested.Contains(docEntry));
        }

        // Only rows with PosId2 equal to 0 are read, and a null ApsView counts as visible.
        var planningRows = await beasContext.WorkOrderPlannings.AsNoTracking()
            .Where(r => r.PlanningId == LivePlan && selected.Contains(r.DocEntry) &&
                        r.PosId2 == 0 && (r.ApsView ?? 1) == 1)
            .ToListAsync(cancellationToken);
        if (planningRows.Count == 0)
        {
            return new ApsGanttDto();
        }

        var plannedDocEntries = planningRows.Select(r => r.DocEntry).Distinct().ToList();
        // Delivery rows and blank resource ids are excluded, so only real resources are loaded.
        var resourceCodes = planningRows
            .Where(r => r.ResourceType != DeliveryRow && !string.IsNullOrWhiteSpace(r.ResourceId))
            .Select(r => r.ResourceId!.Trim()).Distinct().ToList();
        // Totals take precedence over plain dates, and today fills in when both are null. The time
        // of day is dropped before the margin is applied.
        var from = planningRows.Min(r => r.TotalStartDate ?? r.StartDate ?? DateTime.Today).Date.AddDays(-DaysBeforeFirstStart);
        var to = planningRows.Max(r => r.TotalEndDate ?? r.EndDate ?? DateTime.Today).Date.AddDays(DaysAfterLastEnd);
        if (to > from.AddDays(MaxRangeDays))
        {
            to = from.AddDays(MaxRangeDays);
        }

        // The calendar is loaded before the loads because capacity falls back to its working
        // percentages.
        var resources = await LoadResourcesAsync(resourceCodes, cancellationToken);
        var calendar = await LoadCalendarAsync(from, to, cancellationToken);

        // The awaits in this initializer run one after another, as a single context does not allow
        // parallel queries.
        return new ApsGanttDto
        {
            From = from,
            To = to,
            Orders = await BuildOrdersAsync(planningRows, plannedDocEntries, resources, cancellationToken),
            Links = await LoadLinksAsync(plannedDocEntries, cancellationToken),
            Calendar = calendar,
            Resources = await LoadResourceLoadsAsync(resources, calendar, from, to, cancellationToken)
        };
    }

    /// <summary>
    /// Loads header, position and routing details for all orders at once, then joins them to the
    /// planning rows in memory through dictionaries.
    /// </summary>
    private async Task<List<ApsGanttOrderDto>> BuildOrdersAsync(List<WorkOrderPlanningDB> planningRows,
        List<int> docEntries, Dictionary<string, ResourceRow> resources, CancellationToken cancellationToken)
    {
        var headers = (await beasContext.WorkOrders.AsNoTracking()
                .Where(h => docEntries.Contains(h.DocEntry))
                .Select(h => new
                {
                    h.DocEntry, h.SalesOrder, h.CustomerName, h.Item, h.PriorityId, h.DeliveryDate
                })
                .ToListAsync(cancellationToken))
            .ToDictionary(h => h.DocEntry, h => new HeaderRow(h.DocEntry, h.SalesOrder, h.CustomerName,
                h.Item, h.PriorityId, h.DeliveryDate));

        var positions = (await beasContext.WorkOrdersPositions.AsNoTracking()
                .Where(p => docEntries.Contains(p.DocEntry))
                .Select(p => new
                {
                    p.DocEntry, p.LineNumber, p.ItemCode, p.ItemName, p.QuantityPlanned,
                    p.UnitOfMeasureCode, p.StartDateFixed, p.DeliveryDate, p.EndDate
                })
                .ToListAsync(cancellationToken))
            .ToDictionary(p => (p.DocEntry, p.LineNumber), p => new PositionRow(p.DocEntry, p.LineNumber,
                p.ItemCode, p.ItemName, p.QuantityPlanned, p.UnitOfMeasureCode,
                p.StartDateFixed == Yes, p.DeliveryDate, p.EndDate));

        // Routing rows are grouped by document, line and operation, and only the first description
        // is kept, so duplicate keys do not throw.
        var operations = (await beasContext.WorkOrderRoutings.AsNoTracking()
                .Where(o => docEntries.Contains(o.DocEntry))
                .Select(o => new { o.DocEntry, o.LineNumber, o.PosId, o.Description })
                .ToListAsync(cancellationToken))
            .GroupBy(o => (o.DocEntry, o.LineNumber, o.PosId))
            .ToDictionary(g => g.Key, g => new OperationRow(g.Key.DocEntry, g.Key.LineNumber, g.Key.PosId, g.First().Description));

        // Produces one Gantt order per document entry, in ascending order.
        return planningRows
            .GroupBy(r => r.DocEntry)
            .Select(order => BuildOrder(order.Key, order.ToList(), headers, positions, operations, resources))
            .OrderBy(o => o.DocEntry)
            .ToList();
    }

    /// <summary>
    /// When the header is missing, its fields stay null but the order is still built from its
    /// planning rows.
    /// </summary>
    private static ApsGanttOrderDto BuildOrder(int docEntry, List<WorkOrderPlanningDB> rows,
        Dictionary<int, HeaderRow> headers, Dictionary<(int, int), PositionRow> positions,
        Dictionary<(int, int, int), OperationRow> operations, Dictionary<string, ResourceRow> resources)
    {
        var header = headers.GetValueOrDefault(docEntry);
        // A position is kept only if it has operations or a delivery date; a delivery row alone
        // with no date would add nothing to draw.
        var orderPositions = rows.GroupBy(r => r.LineNumber).Select(position =>
            BuildPosition(docEntry, position.Key, position.ToList(), positions, operations, resources))
            .Where(p => p.Operations.Count > 0 || p.DeliveryDate != null)
            .OrderBy(p => p.LineNumber).ToList();

        return new ApsGanttOrderDto
        {
            DocEntry = docEntry,
            SalesOrder = header?.SalesOrder,
            CustomerName = header?.CustomerName,
            ItemCode = header?.ItemCode,
            Priority = header?.Priority,
            DeliveryDate = header?.DeliveryDate,
            Start = orderPositions.Min(p => p.Start),
            End = orderPositions.Max(p => p.End),
            IsLate = orderPositions.Any(p => p.IsLate),
            Positions = orderPositions
        };
    }

    /// <summary>
    /// Turns the planning rows of one line into operations. Delivery rows contribute only the
    /// delivery date and are not listed as operations.
    /// </summary>
    private static ApsGanttPositionDto BuildPosition(int docEntry, int lineNumber, List<WorkOrderPlanningDB> rows,
        Dictionary<(int, int), PositionRow> positions, Dictionary<(int, int, int), OperationRow> operations,
        Dictionary<string, ResourceRow> resources)
    {
        var position = positions.GetValueOrDefault((docEntry, lineNumber));
        //Liefertermin: Positionsdatum schlägt den Termin der Liefer-Zeile
        var delivery = position?.DeliveryDate ?? rows.FirstOrDefault(r => r.ResourceType == DeliveryRow)?.StartDate;
        // Operations are ordered by operation id and then by start.
        var operationRows = rows.Where(r => r.ResourceType != DeliveryRow)
            .OrderBy(r => r.PosId).ThenBy(r => r.StartDate)
            .Select(r =>
            {
                var resourceId = r.ResourceId?.Trim();
                // The lookup uses the normalised key, so a planning value "abc " finds a resource
                // stored as "ABC".
                var resource = resourceId != null ? resources.GetValueOrDefault(NormalizeResource(resourceId)) : null;
                return new ApsGanttOperationDto
                {
                    Number = r.Number.Trim(),
                    OperationId = r.PosId,
                    Sequence = r.RowNumber ?? 0,
                    Description = operations.GetValueOrDefault((docEntry, lineNumber, r.PosId))?.Description,
                    ResourceId = resourceId,
                    ResourceName = resource?.Description,
                    ResourceType = r.ResourceType == ExternalResource ? ExternalResource : "R",
                    Start = r.StartDate,
                    End = r.EndDate,
                    TotalStart = r.TotalStartDate,
                    TotalEnd = r.TotalEndDate,
                    DurationMinutes = r.DurationMinutes,
                    PastDelivery = IsPastDelivery(r.EndDate, delivery),
                    Fixed = position?.StartFixed ?? false
                };
            })
            .ToList();

        // The position is late if its own planned end or any operation ends on a day after the
        // delivery date.
        return new ApsGanttPositionDto
        {
            LineNumber = lineNumber,
            ItemCode = position?.ItemCode,
            ItemName = position?.ItemName,
            Quantity = position?.Quantity,
            UnitOfMeasure = position?.UnitOfMeasure,
            DeliveryDate = delivery,
            Start = operationRows.Min(o => o.Start),
            End = operationRows.Max(o => o.End),
            PlannedEnd = position?.EndDate,
            IsLate = IsPastDelivery(position?.EndDate, delivery) || operationRows.Any(o => o.PastDelivery),
            Operations = operationRows
        };
    }

    /// <summary>
    /// Returns resources keyed by their trimmed, upper-cased code. When several rows share a key,
    /// the first one wins.
    /// </summary>
    private async Task<Dictionary<string, ResourceRow>> LoadResourcesAsync(List<string> codes, CancellationToken cancellationToken)
    {
        if (codes.Count == 0)
        {
            return new Dictionary<string, ResourceRow>();
        }

        var rows = await beasContext.Resources.AsNoTracking()
            .Where(r => codes.Contains(r.Code))
            .Select(r => new { r.Code, r.Description, r.CapacityHoursPerDay, r.MachinePersonCount })
            .ToListAsync(cancellationToken);

        // Daily hours are capacity multiplied by machine or person count; a null count means 1 and
        // a null capacity means 0, so 8 hours with 2 machines gives 16.
        return rows.GroupBy(r => NormalizeResource(r.Code))
            .ToDictionary(g => g.Key, g => new ResourceRow(g.First().Code.Trim(), g.First().Description,
                (g.First().CapacityHoursPerDay ?? 0) * (g.First().MachinePersonCount ?? decimal.One)));
    }

    /// <summary>
    /// Reads precedence links of the live plan for the planned orders. Numbers are trimmed to match
    /// the trimmed operation numbers of the Gantt rows.
    /// </summary>
    private async Task<List<ApsGanttLinkDto>> LoadLinksAsync(List<int> docEntries, CancellationToken cancellationToken)
    {
        var links = await beasContext.WorkOrderPlanningLinks.AsNoTracking()
            .Where(l => l.PlanningId == LivePlan && docEntries.Contains(l.DocEntry))
            .Select(l => new { l.FromNumber, l.ToNumber, l.LinkType })
            .ToListAsync(cancellationToken);

        return links.Select(l => new ApsGanttLinkDto
        {
            FromNumber = l.FromNumber.Trim(),
            ToNumber = l.ToNumber.Trim(),
            Type = l.LinkType
        }).ToList();
    }

    /// <summary>
    /// Days absent from the factory calendar are absent from this list, and the capacity lookup
    /// then treats them as 100 percent.
    /// </summary>
    private async Task<List<ApsCalendarDayDto>> LoadCalendarAsync(DateTime from, DateTime to,
        CancellationToken cancellationToken)
    {
        var days = await beasContext.FactoryCalendars.AsNoTracking()
            .Where(d => d.DateId >= from && d.DateId <= to)
            .OrderBy(d => d.DateId)
            .Select(d => new { d.DateId, d.WorkingDay, d.Info })
            .ToListAsync(cancellationToken);

        return days.Select(d => new ApsCalendarDayDto
        {
            Date = d.DateId.Date,
            WorkingPercent = d.WorkingDay ?? 100,
            Info = string.IsNullOrWhiteSpace(d.Info) ? null : d.Info.Trim()
        }).ToList();
    }

    /// <summary>
    /// Tageskapazität je Ressource: Ressourcen-Grundwerte verteilt über das
    /// Fabrikkalender-Signal und die eigenen Abweichungen der Ressource.
    /// </summary>
    private async Task<List<ApsResourceLoadDto>> LoadResourceLoadsAsync(Dictionary<string, ResourceRow> resources,
        List<ApsCalendarDayDto> calendar, DateTime from, DateTime to, CancellationToken cancellationToken)
    {
        // Without resources there is nothing to report, and the allocation and calendar queries
        // are skipped.
        if (resources.Count == 0)
        {
            return [];
        }

        var codes = resources.Values.Select(r => r.Code).ToList();
        // Exclusive upper bound that covers the whole last day of the range.
        var toEnd = to.AddDays(1);

        // Selects allocations that overlap the range; an allocation with no end date is treated as
        // ending at its start.
        var allocationRows = await beasContext.ResourceAllocations.AsNoTracking()
            .Where(a => a.ResourceType == WorkCenterAllocation && a.Resource != null &&
                        codes.Contains(a.Resource) && a.StartDate < toEnd &&
                        (a.EndDate ?? a.StartDate)! >= from)
            .Select(a => new { a.Resource, a.StartDate, a.EndDate, a.TimeMinutes })
            .ToListAsync(cancellationToken);
        // Rows whose start is null cannot pass the start comparison in the query, so the start is
        // present here.
        var allocations = allocationRows.Select(a =>
                new AllocationRow(NormalizeResource(a.Resource!), a.StartDate!.Value, a.EndDate, a.TimeMinutes ?? 0))
            .ToList();

        var calendarDays = await beasContext.ResourceCalendars.AsNoTracking()
            .Where(c => c.ResourceType == ResourceCalendarRow && codes.Contains(c.Resource) &&
                        c.DateId >= from && c.DateId < toEnd)
            .Select(c => new { c.Resource, c.DateId, c.CapacityHoursPerDay, c.MachinePersonCount })
            .ToListAsync(cancellationToken);

        // Sums the per-day calendar rows for each normalised resource; here a null count means 0,
        // so 7.5 hours with count 2 gives 15.
        var calendarHours = calendarDays
            .GroupBy(c => (Resource: NormalizeResource(c.Resource), Day: c.DateId.Date))
            .ToDictionary(g => g.Key, g => g.Sum(c => (c.CapacityHoursPerDay ?? 0) * (c.MachinePersonCount ?? 0)));
        var workingPercent = calendar.GroupBy(d => d.Date)
            .ToDictionary(g => g.Key, g => g.First().WorkingPercent);

        //Belastung: Abteilungszeiten werden über die Anwesenheitszeit verteilt
        //und je Kalendertag erfasst
        var days = Enumerable.Range(0, (to.Date - from.Date).Days + 1).Select(offset => from.Date.AddDays(offset)).ToList();
        // Minutes accumulate per resource and day; parts that fall on days outside the range are
        // stored but never read.
        var loadMinutes = new Dictionary<(string Resource, DateTime Day), decimal>();
        foreach (var allocation in allocations)
        {
            SpreadAllocation(allocation, day => capacityHoursOf(allocation.Resource, day))
                .ForEach(part => loadMinutes[(allocation.Resource, part.Day)] =
                    loadMinutes.GetValueOrDefault((allocation.Resource, part.Day)) + part.Minutes);
        }

        // Resources come out ordered by code, each with one entry for every day from the start to
        // the end inclusive. Minutes are converted to hours and rounded, so 135 minutes becomes
        // 2.25.
        return resources.OrderBy(r => r.Value.Code).Select(resource => new ApsResourceLoadDto
        {
            ResourceId = resource.Value.Code,
            Description = resource.Value.Description,
            Days = days.Select(day => new ApsResourceDayDto
            {
                Date = day,
                CapacityHours = capacityHoursOf(resource.Key, day),
                LoadHours = Math.Round(loadMinutes.GetValueOrDefault((resource.Key, day)) / 60, 2)
            }).ToList()
        }).ToList();

        // A resource calendar entry for the day wins; otherwise base hours are scaled by the
        // factory working percent, so 16 hours at 50 percent gives 8.
        decimal capacityHoursOf(string resourceKey, DateTime day)
        {
            if (calendarHours.TryGetValue((resourceKey, day), out var hours))
            {
                return hours;
            }

            return (resources.GetValueOrDefault(resourceKey)?.HoursPerDay ?? 0) *
                   workingPercent.GetValueOrDefault(day, 100) / 100;
        }
    }

    /// <summary>
    /// Verteilt eine Abteilungszeit (Minuten) über die Tage der Anwesenheitszeit
    /// und wiegt tageweise nach der Tageskapazität.
    /// Ohne Kapazität wird nach der Anwesenheitszeit verteilt.
    /// </summary>
    internal static List<(DateTime Day, decimal Minutes)> SpreadAllocation(AllocationRow allocation,
        Func<DateTime, decimal> capacityHours)
    {
        // A missing end, or one not after the start, collapses the allocation onto its start.
        var start = allocation.Start;
        var end = allocation.End is { } e && e > start ? e : start;
        // Allocations within a single day, or with zero or negative minutes, go entirely to the
        // start day.
        if (end.Date == start.Date || allocation.Minutes <= 0)
        {
            return [(start.Date, allocation.Minutes)];
        }

        var attendance = new List<(DateTime Day, decimal Hours, decimal CapacityHours)>();
        // Each day gets the hours of the allocation that fall inside it. From day 1 at 18:00 to
        // day 3 at 06:00 this gives 6, 24 and 6 hours, and an end exactly at midnight adds no
        // empty last day.
        for (var day = start.Date; day < end; day = day.AddDays(1))
        {
            var portionStart = day < start ? start : day;
            var portionHours = (decimal)((day.AddDays(1) > end ? end : day.AddDays(1)) - portionStart).TotalHours;
            // Capacity is prorated by the covered share of the day, so 8 daily hours over 6
            // covered hours count as 2.
            attendance.Add((day, portionHours, capacityHours(day) * portionHours / 24));
        }

        // With 2, 8 and 2 capacity hours the total is 12, and 600 minutes split into 100, 400 and
        // 100.
        var capacityTotal = attendance.Sum(d => d.CapacityHours);
        var byCapacity = capacityTotal > 0;
        // If no day has capacity, the minutes are split by attendance hours instead, which avoids
        // dividing by zero.
        var total = byCapacity ? capacityTotal : attendance.Sum(d => d.Hours);
        // Days whose share is zero are left out.
        return attendance
            .Select(d => (d.Day, allocation.Minutes * (byCapacity ? d.CapacityHours : d.Hours) / total))
            .Where(d => d.Item2 > 0).ToList();
    }

    /// <summary>
    /// Common key for matching resource codes from different tables regardless of padding or case.
    /// </summary>
    private static string NormalizeResource(string code) => code.Trim().ToUpperInvariant();

    private sealed record HeaderRow(int DocEntry, string? SalesOrder, string? CustomerName, string? ItemCode,
        string? Priority, DateTime? DeliveryDate);

    private sealed record PositionRow(int DocEntry, int LineNumber, string? ItemCode, string? ItemName,
        decimal? Quantity, string? UnitOfMeasure, bool StartFixed, DateTime? DeliveryDate, DateTime? EndDate);

    private sealed record OperationRow(int DocEntry, int LineNumber, int OperationId, string? Description);

    /// <summary>
    /// HoursPerDay already includes the machine or person count.
    /// </summary>
    private sealed record ResourceRow(string Code, string? Description, decimal HoursPerDay);

    /// <summary>
    /// Minutes is the allocated time that SpreadAllocation distributes across the days.
    /// </summary>
    internal sealed record AllocationRow(string Resource, DateTime Start, DateTime? End, int Minutes);
}
