namespace BeasBusiness.Models.Maintenance.MaintenanceHistory;

// Written from their callers (MaintenanceHistoryMapper, the MaintenanceHistories controller and
// the OData model, which keys MaintenanceHistoryDto by MaintenanceNumber and HistoryCounter).

/// <summary>
/// One maintenance history event, with the remarks of its plan when the plan exists.
/// </summary>
public class MaintenanceHistoryDto
{
    public int MaintenanceNumber { get; set; }
    public int HistoryCounter { get; set; }
    public string? PlanId { get; set; }
    public string? PlanRemarks { get; set; }
    public int? DocEntry { get; set; }
    public DateTime? Date { get; set; }
    public int? HistoryType { get; set; }
    public string? Remarks { get; set; }
    public int? DocumentNumber { get; set; }
}

/// <summary>
/// A SAP service call opened from a maintenance history event.
/// </summary>
public class MaintenanceServiceCallDto
{
    public int CallId { get; set; }
    public string? Subject { get; set; }
    public string? CustomerCode { get; set; }
    public string? CustomerName { get; set; }
    public DateTime? CreateDate { get; set; }
    public DateTime? CloseDate { get; set; }
    public DateTime? ContractDate { get; set; }
    public DateTime? ResolutionDate { get; set; }
    public string? StatusName { get; set; }
    public int? ContractId { get; set; }
    public string? PlanId { get; set; }
    public int? DocEntry { get; set; }
}

/// <summary>
/// A SAP activity created from a maintenance history event.
/// </summary>
public class MaintenanceActivityDto
{
    public int ActivityCode { get; set; }
    public string? CardCode { get; set; }
    public string? CardName { get; set; }
    public DateTime? ContactDate { get; set; }
    public int? ContactTime { get; set; }
    public bool Closed { get; set; }
    public string? Details { get; set; }
    public string? Notes { get; set; }
    public string? ActivityTypeName { get; set; }
    public string? Action { get; set; }
    public string? PlanId { get; set; }
    public int? DocEntry { get; set; }
}
