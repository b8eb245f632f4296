namespace BeasBusiness.Models.Views.Aps;

/// <summary>
/// Aggregate payload for the APS management dashboard: KPIs, resource load,
/// per-day/per-week buckets, slack distribution and priority/customer breakdowns over a restricted
/// set of orders, plus the material view of the saved MRP plan.
/// </summary>
public class ApsDashboardDto
{
    /// <summary>Echo of the effective window.</summary>
    public DateTime? From { get; set; }
    /// <summary>
    /// Null on either end of the echoed window means that side was not bounded.
    /// </summary>
    public DateTime? To { get; set; }
    public required ApsDashboardKpisDto Kpis { get; set; }
    /// <summary>Materials &amp; components from the saved MRP plan; null while none exists.</summary>
    public ApsDashboardMaterialsDto? Materials { get; set; }
    /// <summary>
    /// All lists start empty rather than null, so an empty selection serializes as empty arrays.
    /// </summary>
    public List<ApsDashboardResourceDto> Resources { get; set; } = new();
    public List<ApsDashboardResourceWeekDto> ResourceWeeks { get; set; } = new();
    public List<ApsDashboardDayDto> Days { get; set; } = new();
    public List<ApsDashboardWeekDto> Weeks { get; set; } = new();
    public List<ApsDashboardSlackBucketDto> Slack { get; set; } = new();
    public List<ApsDashboardGroupDto> Priorities { get; set; } = new();
    public List<ApsDashboardGroupDto> Customers { get; set; } = new();
    /// <summary>Orders of the dashboard order table.</summary>
    public List<ApsDashboardOrderDto> Orders { get; set; } = new();
}

/// <summary>
/// Counts and hour totals over the restricted order selection of the dashboard.
/// </summary>
public class ApsDashboardKpisDto
{
    public int OrdersSelected { get; set; }
    public int PositionsSelected { get; set; }
    public int OrdersScheduled { get; set; }
    public int OrdersUnscheduled { get; set; }
    /// <summary>Scheduled operations in scope.</summary>
    public int Operations { get; set; }
    public int ExternalOperations { get; set; }
    /// <summary>Orders whose last scheduled operation ends after the delivery date.</summary>
    public int LateOrders { get; set; }
    /// <summary>
    /// Positions counterpart of LateOrders.
    /// </summary>
    public int LatePositions { get; set; }
    /// <summary>Share of scheduled orders delivered on time.</summary>
    public decimal OnTimePercent { get; set; }
    /// <summary>Average delivery slip in days over late orders only (null = none late).</summary>
    public decimal? AverageDaysLate { get; set; }
    /// <summary>
    /// Null together with AverageDaysLate when no order is late.
    /// </summary>
    public int? MaxDaysLate { get; set; }
    public int StartedOrders { get; set; }
    public int FixedOrders { get; set; }
    public int LockedOrders { get; set; }
    public int PrintedOrders { get; set; }
    /// <summary>Orders among the selection due within the next 7 days.</summary>
    public int DueNext7Days { get; set; }
    /// <summary>Operations among the selected orders starting within the next 7 days.</summary>
    public int OperationsNext7Days { get; set; }
    public int Resources { get; set; }
    public int OverloadedResources { get; set; }
    public int OverloadedResourceDays { get; set; }
    /// <summary>
    /// Capacity minus load gives FreeHours, and load beyond capacity gives OverloadHours, e.g. 40 h
    /// capacity and 46 h load give 0 free and 6 overload.
    /// </summary>
    public decimal CapacityHours { get; set; }
    public decimal LoadHours { get; set; }
    public decimal FreeHours { get; set; }
    public decimal OverloadHours { get; set; }
    /// <summary>
    /// Load over capacity as a percent, e.g. 46 h of 40 h gives 115.
    /// </summary>
    public decimal UtilizationPercent { get; set; }
    /// <summary>Capacity/load of the next 7 calendar days.</summary>
    public decimal Next7DaysCapacityHours { get; set; }
    public decimal Next7DaysLoadHours { get; set; }
    /// <summary>Not capped at 100: an over-allocated week stays visible as >100.</summary>
    public decimal Next7DaysUtilizationPercent { get; set; }
    /// <summary>
    /// Resource with the highest utilization in range; null when there are no resources.
    /// </summary>
    public string? BottleneckResource { get; set; }
    public decimal BottleneckUtilizationPercent { get; set; }
    /// <summary>
    /// Resource and day of the highest single-day utilization.
    /// </summary>
    public string? PeakResource { get; set; }
    public DateTime? PeakDate { get; set; }
    public decimal PeakUtilizationPercent { get; set; }
    /// <summary>Earliest/latest scheduled operation in scope.</summary>
    public DateTime? PlanStart { get; set; }
    public DateTime? PlanEnd { get; set; }
    /// <summary>
    /// Span in days between PlanStart and PlanEnd.
    /// </summary>
    public int HorizonDays { get; set; }
}

public class ApsDashboardResourceDto
{
    public required string ResourceId { get; set; }
    public string? Description { get; set; }
    public decimal CapacityHours { get; set; }
    public decimal LoadHours { get; set; }
    /// <summary>
    /// Free and overload hours of one resource; at most one of them is above zero on the same
    /// total.
    /// </summary>
    public decimal FreeHours { get; set; }
    public decimal OverloadHours { get; set; }
    /// <summary>Not capped at 100: overload shows as >100.</summary>
    public decimal UtilizationPercent { get; set; }
    /// <summary>Resource has load but no capacity in range.</summary>
    public bool CapacityMissing { get; set; }
    /// <summary>
    /// Highest single-day utilization of this resource, reached on PeakDate.
    /// </summary>
    public decimal PeakUtilizationPercent { get; set; }
    public DateTime? PeakDate { get; set; }
    public int OverloadedDays { get; set; }
    /// <summary>Earliest day of over-allocation.</summary>
    public DateTime? FirstOverloadDate { get; set; }
    /// <summary>Load vs capacity of the coming 7 days.</summary>
    public decimal Next7DaysUtilizationPercent { get; set; }
    public int Operations { get; set; }
    /// <summary>Distinct production orders placing at least one operation on this resource in the range.</summary>
    public int Orders { get; set; }
}

public class ApsDashboardResourceWeekDto
{
    public required string ResourceId { get; set; }
    /// <summary>ISO week key (yyyy-Www) and its Monday, same as the other weekly buckets.</summary>
    public required string Week { get; set; }
    /// <summary>
    /// Monday of the ISO week in Week, so weeks can be sorted and joined on it.
    /// </summary>
    public DateTime WeekStart { get; set; }
    public decimal CapacityHours { get; set; }
    public decimal LoadHours { get; set; }
    /// <summary>
    /// Nullable so a week without capacity gives no percent instead of a division by zero.
    /// </summary>
    public decimal? UtilizationPercent { get; set; }
}

public class ApsDashboardDayDto
{
    public DateTime Date { get; set; }
    /// <summary>
    /// Share of the day that is working time.
    /// </summary>
    public decimal WorkingPercent { get; set; }
    public decimal CapacityHours { get; set; }
    public decimal LoadHours { get; set; }
    /// <summary>
    /// Resources whose load exceeds capacity on that day.
    /// </summary>
    public int OverloadedResources { get; set; }
    /// <summary>Scheduled operations whose start falls on that calendar day.</summary>
    public int OperationsStarting { get; set; }
}

public class ApsDashboardWeekDto
{
    /// <summary>ISO week key (yyyy-Www) and its Monday.</summary>
    public required string Week { get; set; }
    public DateTime WeekStart { get; set; }
    /// <summary>
    /// True for the ISO week containing today.
    /// </summary>
    public bool IsCurrent { get; set; }
    /// <summary>Scheduled orders in scope due in that ISO week and delivered on time.</summary>
    public int OnTimeDeliveries { get; set; }
    /// <summary>Scheduled orders in scope due in that ISO week whose last operation ends later.</summary>
    public int LateDeliveries { get; set; }
    /// <summary>Orders whose earliest scheduled operation starts in the week.</summary>
    public int OrdersStarting { get; set; }
    /// <summary>Orders whose last scheduled operation ends in the week.</summary>
    public int OrdersFinishing { get; set; }
    public decimal CapacityHours { get; set; }
    public decimal LoadHours { get; set; }
}

public class ApsDashboardSlackBucketDto
{
    /// <summary>Stable bucket key.</summary>
    public required string Key { get; set; }
    /// <summary>
    /// Bounds of the slack range in days; null leaves that side open, as in a catch-all late or
    /// far-ahead bucket.
    /// </summary>
    public int? From { get; set; }
    public int? To { get; set; }
    public int Orders { get; set; }
}

public class ApsDashboardGroupDto
{
    /// <summary>Priority label or customer key.</summary>
    public required string Key { get; set; }
    public int Orders { get; set; }
    public int LateOrders { get; set; }
    /// <summary>
    /// Summed operation hours of the orders in the group.
    /// </summary>
    public decimal LoadHours { get; set; }
}

/// <summary>One scheduled production order for the dashboard order table.</summary>
public class ApsDashboardOrderDto
{
    public int DocEntry { get; set; }
    public string? SalesOrder { get; set; }
    public string? CustomerName { get; set; }
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? Priority { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    /// <summary>Days between the end of the last operation and the delivery date; negative = late.</summary>
    public int? SlackDays { get; set; }
    public bool IsLate { get; set; }
    /// <summary>
    /// Number of order positions in the order.
    /// </summary>
    public int Positions { get; set; }
    /// <summary>Scheduled operations of the order.</summary>
    public int Operations { get; set; }
    public decimal LoadHours { get; set; }
    /// <summary>At least one scheduled operation is fixed.</summary>
    public bool Fixed { get; set; }
    /// <summary>Distinct components of this order still unavailable in the saved plan.</summary>
    public int ShortComponents { get; set; }
    /// <summary>Earliest day of a component shortage.</summary>
    public DateTime? FirstShortageDate { get; set; }
}

/// <summary>Materials &amp; components of the dashboard: MRP plan health summary and shortages joined to production.</summary>
public class ApsDashboardMaterialsDto
{
    /// <summary>The saved plan's headline.</summary>
    public required Views.MrpDashboard.MrpDashboardScenarioDto Scenario { get; set; }
    /// <summary>Header KPIs of the saved plan.</summary>
    public required Views.MrpDashboard.MrpDashboardKpisDto Kpis { get; set; }
    /// <summary>Distinct scheduled orders in the selection that still have a shortage.</summary>
    public int OrdersWithShortage { get; set; }
    /// <summary>Orders in the selection without any shortage.</summary>
    public int OrdersMaterialReady { get; set; }
    /// <summary>Share of the orders that are shortage-free.</summary>
    public decimal MaterialReadyPercent { get; set; }
    /// <summary>Distinct item codes with a shortage.</summary>
    public int ShortComponents { get; set; }
    /// <summary>Distinct shortage items whose shortage date is within the next 7 days.</summary>
    public int ShortagesStartingSoon { get; set; }
    /// <summary>Scenario switcher.</summary>
    public List<Views.MrpDashboard.MrpDashboardScenarioDto> Scenarios { get; set; } = new();
    /// <summary>OK / minimum / shortage distribution of the items.</summary>
    public List<Views.MrpDashboard.MrpDashboardHealthSliceDto> Health { get; set; } = new();
    /// <summary>Weekly inventory across all items in scope.</summary>
    public List<Views.MrpDashboard.MrpDashboardWeekDto> Timeline { get; set; } = new();
    /// <summary>Shortages per week aligned with the APS dashboard week span.</summary>
    public List<ApsDashboardShortageWeekDto> ShortageHorizon { get; set; } = new();
    /// <summary>Worst-first risk items.</summary>
    public List<Views.MrpDashboard.MrpDashboardRiskItemDto> RiskItems { get; set; } = new();
    /// <summary>
    /// One row per short component line of a production order.
    /// </summary>
    public List<ApsDashboardComponentShortageDto> ComponentShortages { get; set; } = new();
}

/// <summary>Shortages per week of the APS dashboard span.</summary>
public class ApsDashboardShortageWeekDto
{
    /// <summary>ISO week key (<c>yyyy-Www</c>) and its Monday, same keys as the other APS weekly buckets.</summary>
    public required string Week { get; set; }
    public DateTime WeekStart { get; set; }
    public bool IsCurrent { get; set; }
    /// <summary>Distinct items with a shortage day in the week.</summary>
    public int ShortageItems { get; set; }
    /// <summary>Distinct items that fall below minimum stock in the week.</summary>
    public int BelowMinimumItems { get; set; }
}

/// <summary>One production-order component line that the saved MRP plan cannot cover.</summary>
public class ApsDashboardComponentShortageDto
{
    /// <summary>
    /// Production order and line the shortage belongs to.
    /// </summary>
    public int DocEntry { get; set; }
    public int LineNumber { get; set; }
    public string? ProductCode { get; set; }
    public string? CustomerName { get; set; }
    public required string ComponentCode { get; set; }
    public string? ComponentName { get; set; }
    /// <summary>Component unit of measure.</summary>
    public string? Uom { get; set; }
    /// <summary>Open component quantity the order line still needs.</summary>
    public decimal RequiredQuantity { get; set; }
    /// <summary>Quantity that is short.</summary>
    public decimal ShortageQuantity { get; set; }
    /// <summary>Day the shortage becomes visible in MRP.</summary>
    public DateTime? NeedDate { get; set; }
    /// <summary>Start of the first scheduled operation the component is demanded at.</summary>
    public DateTime? OperationStart { get; set; }
    /// <summary>
    /// Days from today to OperationStart; null without a scheduled start.
    /// </summary>
    public int? DaysToStart { get; set; }
    public string? FirstResource { get; set; }
    /// <summary>
    /// Carries the order's late flag so the shortage can be weighed against delivery.
    /// </summary>
    public bool OrderIsLate { get; set; }
}
