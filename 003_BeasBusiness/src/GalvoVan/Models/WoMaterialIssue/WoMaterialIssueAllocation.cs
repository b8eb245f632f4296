using BeasBusiness.Models.InventoryTransaction;

namespace BeasBusiness.Models.WoMaterialIssue;

/// <summary>
/// Reservation-aware automatic allocation for demand-driven work-order material issue.
/// </summary>
public class WoMaterialIssueAutoAssignRequestDto
{
    /// <summary>
    /// Identifies the demand lines to allocate. Plan carries allocations the caller already holds,
    /// which the result builds on.
    /// </summary>
    public List<WoMaterialIssueLineKeyDto> Lines { get; set; } = [];
    public List<WoMaterialIssuePlanLineDto> Plan { get; set; } = [];
    /// <summary>Named source distribution to exclude from ordinary stock once; only its released reservation may return.</summary>
    public string? ExcludedWarehouseCode { get; set; }
}

/// <summary>
/// Plan is the returned plan. Lines reports, for each requested line, what was assigned and what is
/// still short.
/// </summary>
public class WoMaterialIssueAutoAssignResultDto
{
    public List<WoMaterialIssuePlanLineDto> Plan { get; set; } = [];
    public List<WoMaterialIssueAutoAssignLineResultDto> Lines { get; set; } = [];
    /// <summary>Material allocations, excluding exact zero-quantity confirmation candidates.</summary>
    public int AssignmentCount { get; set; }
}

public class WoMaterialIssueAutoAssignLineResultDto
{
    public required int WorkOrderId { get; set; }
    public required int WorkOrderPositionId { get; set; }
    public required int BomLineId { get; set; }
    public string? ItemCode { get; set; }
    /// <summary>Unissued demand, not the already issued part of the line.</summary>
    public required decimal Required { get; set; }
    /// <summary>Newly allocated quantity in the returned plan.</summary>
    public required decimal Assigned { get; set; }
    /// <summary>
    /// The part of Required that could not be allocated. For example, Required 10 and Assigned 7
    /// give a Shortage of 3.
    /// </summary>
    public required decimal Shortage { get; set; }
    public required WoMaterialIssueAutoAssignOutcome Outcome { get; set; }
    /// <summary>Machine-readable shortage reason; clients localize it for display.</summary>
    public string? ReasonKey { get; set; }
}

public class WoMaterialIssueAllocationRequestDto
{
    /// <summary>
    /// Where issued material goes. TargetBinCode only matters for a bin-managed target; see
    /// WoAllocationTargetDto.BinManaged.
    /// </summary>
    public required string TargetWarehouseCode { get; set; }
    public string? TargetBinCode { get; set; }
    public DateTime? DocumentDate { get; set; }
    public string? Comments { get; set; }
    public List<WoMaterialIssuePlanLineDto> Plan { get; set; } = [];
}

/// <summary>
/// Describes a possible issue target. BinCodes lists selectable bins and is empty when none apply.
/// </summary>
public class WoAllocationTargetDto
{
    public required string WarehouseCode { get; set; }
    public required bool BinManaged { get; set; }
    public string? DefaultBinCode { get; set; }
    public List<string> BinCodes { get; set; } = [];
}
