namespace BeasBusiness.Models.Views.Aps;

/// <summary>
/// Read model for the APS production planning Gantt: orders with positions and operations,
/// operation links, calendar days and resource day load.
/// </summary>
public class ApsGanttDto
{
    /// <summary>
    /// Window of the Gantt; null leaves a side open.
    /// </summary>
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
    public List<ApsGanttOrderDto> Orders { get; set; } = new();
    /// <summary>
    /// Links join operations through their Number, not OperationId.
    /// </summary>
    public List<ApsGanttLinkDto> Links { get; set; } = new();
    /// <summary>
    /// One entry per calendar day of the window.
    /// </summary>
    public List<ApsCalendarDayDto> Calendar { get; set; } = new();
    /// <summary>Day load per resource for the detail panel; empty until a plan has been saved.</summary>
    public List<ApsResourceLoadDto> Resources { get; set; } = new();
}

public class ApsGanttOrderDto
{
    public int DocEntry { get; set; }
    public string? SalesOrder { get; set; }
    public string? CustomerName { get; set; }
    /// <summary>Item of the first position, for display in the order list.</summary>
    public string? ItemCode { get; set; }
    public string? Priority { get; set; }
    public DateTime? DeliveryDate { get; set; }
    /// <summary>
    /// Span from the first operation start to the last operation end.
    /// </summary>
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    /// <summary>
    /// True when the scheduled end falls after the delivery date.
    /// </summary>
    public bool IsLate { get; set; }
    public List<ApsGanttPositionDto> Positions { get; set; } = new();
}

public class ApsGanttPositionDto
{
    public int LineNumber { get; set; }
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public decimal? Quantity { get; set; }
    /// <summary>
    /// UoM of the position quantity, shown next to the quantities in the Gantt panel.
    /// </summary>
    public string? UnitOfMeasure { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    /// <summary>
    /// Planned end, shown alongside the scheduled End.
    /// </summary>
    public DateTime? PlannedEnd { get; set; }
    public bool IsLate { get; set; }
    /// <summary>
    /// Operations of the position in planner order; drives the operation band and detail panel.
    /// </summary>
    public List<ApsGanttOperationDto> Operations { get; set; } = new();
}

public class ApsGanttOperationDto
{
    /// <summary>
    /// Operation number; the key the links refer to.
    /// </summary>
    public required string Number { get; set; }
    public int OperationId { get; set; }
    /// <summary>
    /// Order of the operation within its position.
    /// </summary>
    public int Sequence { get; set; }
    public string? Description { get; set; }
    public string? ResourceId { get; set; }
    public string? ResourceName { get; set; }
    public string? ResourceType { get; set; }
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    /// <summary>
    /// Outer span of the operation, beside the Start and End of its own working time.
    /// </summary>
    public DateTime? TotalStart { get; set; }
    public DateTime? TotalEnd { get; set; }
    /// <summary>
    /// Null when no duration is known.
    /// </summary>
    public int? DurationMinutes { get; set; }
    /// <summary>This operation was scheduled past its delivery date.</summary>
    public bool PastDelivery { get; set; }
    /// <summary>
    /// Operation flagged fixed.
    /// </summary>
    public bool Fixed { get; set; }
}

/// <summary>Successor link between operations.</summary>
public class ApsGanttLinkDto
{
    /// <summary>Predecessor operation.</summary>
    public required string FromNumber { get; set; }
    /// <summary>Successor operation.</summary>
    public required string ToNumber { get; set; }
    /// <summary>
    /// Kind of dependency between the two operations.
    /// </summary>
    public string? Type { get; set; }
}

/// <summary>
/// Day-level calendar data for the planner chart: working share and chart cell info per day.
/// </summary>
public class ApsCalendarDayDto
{
    public DateTime Date { get; set; }
    /// <summary>
    /// Share of the day that is working time, used to shade the chart.
    /// </summary>
    public decimal WorkingPercent { get; set; }
    /// <summary>Info text of the chart cell.</summary>
    public string? Info { get; set; }
}
