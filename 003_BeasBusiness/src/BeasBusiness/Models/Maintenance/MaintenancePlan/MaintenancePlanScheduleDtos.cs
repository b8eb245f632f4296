namespace BeasBusiness.Models.Maintenance.MaintenancePlan;

// Written from their callers: MaintenancePlansController / MaintenancePlansService.ScheduleOrdersAsync
// and MaintenanceOrderSchedule, which validates the request and computes the order dates.

/// <summary>
/// Schedules maintenance orders of one plan: a single order on StartDate, or, when Recurrence is
/// set, one order per date the pattern (RecurrenceType 1 daily, 2 weekly, 3 monthly, 4 yearly,
/// every Interval units) hits between StartDate and EndDate. Weekly plans tick their weekdays;
/// monthly and yearly plans name DayOfMonth, yearly plans also Month.
/// </summary>
public class MaintenancePlanScheduleRequestDto
{
    public DateTime StartDate { get; set; }
    public bool Recurrence { get; set; }
    public DateTime? EndDate { get; set; }
    public int? RecurrenceType { get; set; }
    public int? Interval { get; set; }
    public bool Monday { get; set; }
    public bool Tuesday { get; set; }
    public bool Wednesday { get; set; }
    public bool Thursday { get; set; }
    public bool Friday { get; set; }
    public bool Saturday { get; set; }
    public bool Sunday { get; set; }
    public int? DayOfMonth { get; set; }
    public int? Month { get; set; }
    public string? Remarks { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
}

/// <summary>
/// Outcome of a schedule request: orders created, dates skipped because an order already stands
/// on them, and the recurrence id shared by the created orders (null when none was taken).
/// </summary>
public class MaintenancePlanScheduleResultDto
{
    public int CreatedCount { get; set; }
    public int SkippedCount { get; set; }
    public int? RecurrenceId { get; set; }
}

/// <summary>
/// Whether the maintenance server task is registered, and whether it is active.
/// </summary>
public class MaintenanceAutomaticTaskStatusDto
{
    public bool Registered { get; set; }
    public bool Active { get; set; }
}

/// <summary>
/// Counts of what one run of the maintenance automatic task created, and the errors it met.
/// </summary>
public class MaintenanceAutomaticTaskResultDto
{
    public int OrdersCreated { get; set; }
    public int WorkOrdersCreated { get; set; }
    public int ServiceCallsCreated { get; set; }
    public int ActivitiesCreated { get; set; }
    public int InterruptionsCreated { get; set; }
    public List<string> Errors { get; set; } = new();
}
