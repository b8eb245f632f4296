namespace BeasBusiness.Models.Views.MrpDashboard;

/// <summary>
/// Transaction explanation of one item state: the stock plus the future flows month by month which
/// clings to the running balance and which a GMB detail projection enriches per bound line
/// (related items, work order links).
/// </summary>
public class MrpDashboardExplanationDto
{
    /// <summary>
    /// Scenario the explanation belongs to.
    /// </summary>
    public int ScenarioId { get; set; }

    public required string ItemCode { get; set; }

    public required string ItemVersion { get; set; }

    public string? ItemName { get; set; }

    public string? ProcurementMethod { get; set; }

    public string? Uom { get; set; }

    /// <summary>P planned, E exploded or S shortage.</summary>
    public required string State { get; set; }

    public decimal OnHand { get; set; }

    /// <summary>
    /// Closing balance after all lines, i.e. the BalanceAfter of the last line.
    /// </summary>
    public decimal Balance { get; set; }

    public decimal MinLevel { get; set; }

    public decimal MaxLevel { get; set; }

    public decimal Reservation { get; set; }

    public int LeadTime { get; set; }

    public decimal UnitPrice { get; set; }

    /// <summary>
    /// Flow lines start with stock, then demand, then supply, following Position.
    /// </summary>
    public List<MrpDashboardExplanationLineDto> Lines { get; set; } = new List<MrpDashboardExplanationLineDto>();
}

/// <summary>
/// One flow line of the explanation table.
/// </summary>
public class MrpDashboardExplanationLineDto
{
    /// <summary>Stock (0), Demand (1) or Supply (2), the sort number of the flow group.</summary>
    public int Position { get; set; }

    /// <summary>Stock, Production, Disassembly, Sales, Transfer, Purchase, On Order, Release or Transit.</summary>
    public string? FlowType { get; set; }

    /// <summary>
    /// Source table of the line; together with DocEntry and LineNum it locates the document line.
    /// </summary>
    public string? TableRef { get; set; }

    public string? Name { get; set; }

    public string? Info { get; set; }

    public DateTime? Date { get; set; }

    public DateTime? RequirementDate { get; set; }

    /// <summary>
    /// Quantity of a supply line; zero for demand lines.
    /// </summary>
    public decimal Inflow { get; set; }

    /// <summary>
    /// Quantity of a demand line; zero for supply lines.
    /// </summary>
    public decimal Outflow { get; set; }

    /// <summary>
    /// Running balance: BalanceAfter = BalanceBefore + Inflow - Outflow, e.g. 40 + 10 - 25 = 25.
    /// </summary>
    public decimal BalanceBefore { get; set; }

    public decimal BalanceAfter { get; set; }

    public int? DocEntry { get; set; }

    public int? LineNum { get; set; }

    /// <summary>Work order link of stock components, filled from the GMB detail projection.</summary>
    public int? WorkOrderId { get; set; }

    public int? WorkOrderPosition { get; set; }

    public string? Supplier { get; set; }

    public string? WhsCode { get; set; }

    /// <summary>
    /// Whether the supply line is approved; counts into the ApprovedPercent of the KPI block.
    /// </summary>
    public bool Approved { get; set; }

    public decimal? DemandQty { get; set; }

    public decimal? CoveredQty { get; set; }

    /// <summary>Related item (pegging) of a GMB bound line. The egg origin of a quantity is that item's own transaction explanation.</summary>
    public string? PegItemCode { get; set; }

    public string? PegItemName { get; set; }

    /// <summary>Balance of the related item in its own explanation: the basis for the egg shortage indicator of the line.</summary>
    public decimal? PegItemBalance { get; set; }

    /// <summary>Item state of the related item in its own explanation.</summary>
    public string? PegItemState { get; set; }
}

/// <summary>
/// Item at risk for the worksheet of the MRP dashboard: an item which is not explained with plenty of
/// stock, one materials requirement variance line carries everything the dashboard needs for
/// its coverage plot, its driver decomposition and the replenishment decisions.
/// </summary>
public class MrpDashboardRiskItemDto
{
    public required string ItemCode { get; set; }

    public required string ItemVersion { get; set; }

    public string? ItemName { get; set; }

    public int? GroupCode { get; set; }

    public string? GroupName { get; set; }

    public string? ProcurementMethod { get; set; }

    public string? Uom { get; set; }

    /// <summary>P planned, E exploded or S shortage.</summary>
    public required string State { get; set; }

    /// <summary>Replenish, Order, In Production or Expedite.</summary>
    public required string Action { get; set; }

    /// <summary>Critical, High, Medium or Low.</summary>
    public required string Urgency { get; set; }

    public decimal OnHand { get; set; }

    public decimal Reservation { get; set; }

    public decimal PurchaseInflow { get; set; }

    public decimal ProductionInflow { get; set; }

    public decimal ProductionOutflow { get; set; }

    public decimal SalesDemand { get; set; }

    /// <summary>
    /// Usable balance, computed like MrpDashboardFlowDto.Balance but for one item.
    /// </summary>
    public decimal Balance { get; set; }

    public decimal MinLevel { get; set; }

    public decimal MaxLevel { get; set; }

    /// <summary>
    /// Suggested replenishment quantity.
    /// </summary>
    public decimal OrderQuantity { get; set; }

    /// <summary>
    /// Uncovered quantity; ShortageValue is this quantity times UnitPrice, e.g. 12 x 2.50 = 30.
    /// </summary>
    public decimal ShortageQuantity { get; set; }

    public decimal ShortageValue { get; set; }

    public decimal UnitPrice { get; set; }

    public int LeadTime { get; set; }

    public string? Supplier { get; set; }

    public string? SupplierName { get; set; }

    public DateTime? FirstDemand { get; set; }

    public DateTime? RequirementDate { get; set; }

    public DateTime? FirstShortageDate { get; set; }

    /// <summary>
    /// Days from today to FirstShortageDate; null without a shortage.
    /// </summary>
    public int? DaysToShortage { get; set; }

    /// <summary>
    /// Latest order date: the requirement date minus LeadTime days.
    /// </summary>
    public DateTime? OrderByDate { get; set; }

    public int DemandLines { get; set; }

    public int SupplyLines { get; set; }

    /// <summary>
    /// Shares of the demand drivers; the Percent values together give about 100.
    /// </summary>
    public List<MrpDashboardCauseShareDto> Causes { get; set; } = new List<MrpDashboardCauseShareDto>();

    /// <summary>Projected stock per week bucket of the selected horizon, mirroring the index order of the egg item RTO projections.</summary>
    public List<decimal> Weeks { get; set; } = new List<decimal>();

    /// <summary>Priority score, larger is more pressing.</summary>
    public int? Priority { get; set; }
}

public class MrpDashboardCauseShareDto
{
    /// <summary>Project, Production, Disassembly, Sales, Transfer or Forecast.</summary>
    public required string FlowType { get; set; }

    public decimal Quantity { get; set; }

    /// <summary>
    /// Share of the item's demand in percent, e.g. 30 out of 120 gives 25.
    /// </summary>
    public decimal Percent { get; set; }

    public int Lines { get; set; }
}

/// <summary>
/// The replenishment proposals of one item state, grouped for the replenishment list of the dashboard.
/// </summary>
public class MrpDashboardActionDto
{
    /// <summary>Purchase, Production or Expedite.</summary>
    public required string Type { get; set; }

    /// <summary>Critical, High, Medium or Low.</summary>
    public required string Urgency { get; set; }

    public required string ItemCode { get; set; }

    public string? ItemName { get; set; }

    public string? Uom { get; set; }

    public decimal Quantity { get; set; }

    /// <summary>
    /// Quantity times unit price of the item.
    /// </summary>
    public decimal Value { get; set; }

    public DateTime? DueDate { get; set; }

    public DateTime? OrderByDate { get; set; }

    /// <summary>
    /// Days the order-by date has passed; null when it is not late.
    /// </summary>
    public int? DaysLate { get; set; }

    public int? LeadTime { get; set; }

    public string? Supplier { get; set; }

    /// <summary>Source reference of the proposal, e.g. "Order 1234".</summary>
    public string? Reference { get; set; }

    /// <summary>
    /// Document entry of the source proposal; null when there is none.
    /// </summary>
    public int? DocEntry { get; set; }
}

/// <summary>Effective MRP scenario of the dashboard including the stamped calculation metadata.</summary>
public class MrpDashboardScenarioDto
{
    public int Id { get; set; }

    public string? Description { get; set; }

    public string? CalculationStatus { get; set; }

    /// <summary>
    /// Time of the last calculation; null before the first calculation.
    /// </summary>
    public DateTime? LastCalculation { get; set; }

    public DateTime? StartedAt { get; set; }

    public DateTime? FinishedAt { get; set; }

    /// <summary>
    /// Seconds from StartedAt to FinishedAt, e.g. 90 for a run of one and a half minutes; null
    /// while running.
    /// </summary>
    public double? DurationSeconds { get; set; }

    /// <summary>Age of the result in hours.</summary>
    public double? AgeHours { get; set; }

    /// <summary>True if the last calculation is overdue or stopped without a freshly calculated result.</summary>
    public bool IsStale { get; set; }

    /// <summary>
    /// Number of result lines of the last calculation.
    /// </summary>
    public int TotalLines { get; set; }

    /// <summary>Maximum BOM level of the last calculation, null before the first calculation.</summary>
    public int? MultiLevelCount { get; set; }

    /// <summary>
    /// Time of the multi-level run in milliseconds.
    /// </summary>
    public int? MultiLevelTimeMs { get; set; }

    public bool ResourceScheduling { get; set; }

    public bool AutomaticCalculation { get; set; }

    public string? ItemFrom { get; set; }

    public string? ItemTo { get; set; }

    public int ItemsPlanned { get; set; }

    public int ItemsExploded { get; set; }

    public int ItemsShortage { get; set; }
}

/// <summary>
/// Complete dashboard payload of one MRP scenario: KPIs, stock/demand/supply flow, timeline, driver
/// decomposition, risk worksheet, replenishment list and the overdue supplies.
/// </summary>
public class MrpDashboardSummaryDto
{
    /// <summary>
    /// Scenario, KPIs and flow are required; the lists default to empty lists.
    /// </summary>
    public required MrpDashboardScenarioDto Scenario { get; set; }

    public required MrpDashboardKpisDto Kpis { get; set; }

    public required MrpDashboardFlowDto Flow { get; set; }

    /// <summary>
    /// At most one slice per state P, E and S.
    /// </summary>
    public List<MrpDashboardHealthSliceDto> Health { get; set; } = new List<MrpDashboardHealthSliceDto>();

    /// <summary>Equal-width bucket series over the scenario horizon, mirroring the egg weakness distribution buckets.</summary>
    public List<MrpDashboardBucketDto> Buckets { get; set; } = new List<MrpDashboardBucketDto>();

    /// <summary>Combined demand series plus supply phases per week, classified by requirement date (MRP II time slicing).</summary>
    public List<MrpDashboardWeekDto> Timeline { get; set; } = new List<MrpDashboardWeekDto>();

    public List<MrpDashboardSourceDto> DemandSources { get; set; } = new List<MrpDashboardSourceDto>();

    public List<MrpDashboardSourceDto> SupplySources { get; set; } = new List<MrpDashboardSourceDto>();

    public List<MrpDashboardDriverDto> DemandCustomers { get; set; } = new List<MrpDashboardDriverDto>();

    public List<MrpDashboardDriverDto> DemandWorkOrders { get; set; } = new List<MrpDashboardDriverDto>();

    public List<MrpDashboardGroupDto> Groups { get; set; } = new List<MrpDashboardGroupDto>();

    /// <summary>Worklist of items not explained with plenty of stock, highest priority first.</summary>
    public List<MrpDashboardRiskItemDto> RiskItems { get; set; } = new List<MrpDashboardRiskItemDto>();

    public List<MrpDashboardActionDto> Actions { get; set; } = new List<MrpDashboardActionDto>();

    public List<MrpDashboardSupplyLineDto> OverdueSupplies { get; set; } = new List<MrpDashboardSupplyLineDto>();

    /// <summary>Warehouse-specific suggestions of the planned orders of the scenario, the basis for the drill-down of the replenishment list.</summary>
    public List<MrpDashboardPlannedOrderDto> PlannedOrders { get; set; } = new List<MrpDashboardPlannedOrderDto>();
}

/// <summary>
/// KPI block of the dashboard. Counts follow the egg item master plus the item transaction explanation:
/// items below minimum show a positive projected stock, produced items excluded, and items over maximum
/// show a projected stock above the maximum stock level.
/// </summary>
public class MrpDashboardKpisDto
{
    /// <summary>
    /// Planned items of all states; healthy, shortage and exploded counts refer to this total.
    /// </summary>
    public int ItemsPlanned { get; set; }

    /// <summary>BOM explosions (E state), a subset of the planned items.</summary>
    public int ItemsExploded { get; set; }

    public int ItemsHealthy { get; set; }

    public int ItemsShortage { get; set; }

    public int ItemsBelowMinimum { get; set; }

    public int ItemsOverMaximum { get; set; }

    /// <summary>Healthy items as percentage of items planned, 100% without any planned item.</summary>
    public decimal CoveragePercent { get; set; }

    public decimal ShortageQuantity { get; set; }

    /// <summary>
    /// Sum of shortage quantity times unit price, in Currency.
    /// </summary>
    public decimal ShortageValue { get; set; }

    /// <summary>Positive projected stock quantity of healthy and over maximum items.</summary>
    public decimal StockQuantity { get; set; }

    public decimal StockValue { get; set; }

    public decimal DemandQuantity { get; set; }

    public decimal SupplyQuantity { get; set; }

    public int DemandLines { get; set; }

    public int SupplyLines { get; set; }

    public int OverdueSupplyLines { get; set; }

    public decimal OverdueSupplyQuantity { get; set; }

    public int OverdueDemandLines { get; set; }

    public int PlannedOrders { get; set; }

    public int PurchaseActions { get; set; }

    public int ProduceActions { get; set; }

    public int ExpediteActions { get; set; }

    public int ShortageItemsToBuy { get; set; }

    public int ShortageItemsToMake { get; set; }

    public decimal? AverageLeadTimeShortage { get; set; }

    public int? MaxLeadTimeShortage { get; set; }

    public DateTime? FirstShortageDate { get; set; }

    public int? DaysToFirstShortage { get; set; }

    /// <summary>
    /// Share of approved supply lines in percent.
    /// </summary>
    public decimal ApprovedPercent { get; set; }

    /// <summary>
    /// Currency of all value fields of the KPI block.
    /// </summary>
    public string? Currency { get; set; }
}

/// <summary>
/// Totals over all items of the scenario; Balance is derived from the other six fields.
/// </summary>
public class MrpDashboardFlowDto
{
    public decimal OnHand { get; set; }

    public decimal Reservation { get; set; }

    public decimal PurchaseInflow { get; set; }

    public decimal ProductionInflow { get; set; }

    public decimal ProductionOutflow { get; set; }

    public decimal SalesDemand { get; set; }

    /// <summary>OnHand minus Reservation plus PurchaseInflow plus ProductionInflow minus ProductionOutflow minus SalesDemand, mirrors the egg lifter "usableBalance".</summary>
    public decimal Balance { get; set; }
}

/// <summary>
/// Item state health donut of the dashboard: P planned, E exploded or S shortage,
/// the slices are sorted state P, E, S.
/// </summary>
public class MrpDashboardHealthSliceDto
{
    public required string State { get; set; }

    public int Items { get; set; }

    public decimal Quantity { get; set; }

    public decimal Value { get; set; }
}

public class MrpDashboardWeekDto
{
    /// <summary>Week bucket label, e.g. 28/12.</summary>
    public required string Week { get; set; }

    /// <summary>
    /// First day of the week bucket; the Week label is derived from it.
    /// </summary>
    public DateTime WeekStart { get; set; }

    public bool IsCurrent { get; set; }

    public decimal Demand { get; set; }

    public decimal Supply { get; set; }

    /// <summary>
    /// Projected stock at the end of the week: the previous week plus Supply minus Demand.
    /// </summary>
    public decimal ProjectedStock { get; set; }

    public int Lines { get; set; }
}

/// <summary>
/// One bucket of the egg weakness distribution: the requirement minus the availability, per item,
/// defined period from bucket creation date to bucket end date, free space splits the remaining time.
/// </summary>
public class MrpDashboardBucketDto
{
    /// <summary>Bucket position, 0 is the grand total bucket.</summary>
    public int Index { get; set; }

    public decimal Quantity { get; set; }

    /// <summary>
    /// Number of items with a quantity in this bucket.
    /// </summary>
    public int Items { get; set; }
}

/// <summary>
/// Reason of the requirement fractionation, materials requirement variance share of the demand or supply quantity.
/// </summary>
public class MrpDashboardSourceDto
{
    /// <summary>One of Sales, Production, Disassembly, Transfer, Forecast, Purchase, On Order, Release or Transit.</summary>
    public required string FlowType { get; set; }

    public int Lines { get; set; }

    public decimal Quantity { get; set; }

    public int Items { get; set; }
}

/// <summary>
/// One driver of the requirement decomposition: a customer project on the demand side, a work order on
/// the production side. Absent for drivers whose source document is not recorded at line level.
/// </summary>
public class MrpDashboardDriverDto
{
    /// <summary>
    /// Unique key of the driver, the label is for display only.
    /// </summary>
    public required string Key { get; set; }

    public required string Label { get; set; }

    public string? Reference { get; set; }

    public decimal Quantity { get; set; }

    public int Lines { get; set; }

    public int Items { get; set; }
}

/// <summary>
/// Shortage figures aggregated per item group; GroupCode is null for items without a group.
/// </summary>
public class MrpDashboardGroupDto
{
    public int? GroupCode { get; set; }

    public required string GroupName { get; set; }

    public int Items { get; set; }

    public int ShortageItems { get; set; }

    public decimal ShortageQuantity { get; set; }

    public decimal ShortageValue { get; set; }

    public decimal StockValue { get; set; }
}

public class MrpDashboardSupplyLineDto
{
    public required string ItemCode { get; set; }

    public string? ItemName { get; set; }

    /// <summary>Purchase, Production, On Order, Release or Transit.</summary>
    public required string FlowType { get; set; }

    public string? Name { get; set; }

    public string? Info { get; set; }

    public decimal Quantity { get; set; }

    public DateTime? Date { get; set; }

    /// <summary>Days past the supply date, 0 if not overdue.</summary>
    public int DaysLate { get; set; }

    public int? DocEntry { get; set; }

    public int? LineNum { get; set; }

    public string? Supplier { get; set; }

    public string? Uom { get; set; }
}

/// <summary>
/// Warehouse-specific suggestion of a materials requirement variance item state: one row per proposal position,
/// mirrors the egg lifter "idsProcPositions".
/// </summary>
public class MrpDashboardPlannedOrderDto
{
    /// <summary>
    /// Proposal position key, one row per position.
    /// </summary>
    public int Id { get; set; }

    public string? ItemCode { get; set; }

    public string? ItemName { get; set; }

    /// <summary>Purchase Order, Purchase (Request) or Fabrication Order.</summary>
    public string? OrderType { get; set; }

    public decimal Quantity { get; set; }

    public string? Uom { get; set; }

    public DateTime? DeliveryDate { get; set; }

    public string? CardCode { get; set; }

    /// <summary>
    /// Unit price in Currency; null when no price is proposed.
    /// </summary>
    public decimal? Price { get; set; }

    public string? Currency { get; set; }

    public string? WhsCode { get; set; }

    /// <summary>
    /// Document number of the base document; null without a base.
    /// </summary>
    public int? BaseDocNum { get; set; }

    public string? Info { get; set; }

    public bool Confirmed { get; set; }
}
