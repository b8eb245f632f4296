/*
 * Request and result shapes for the WoPreAssign operation. A request names one or more work order
 * lines by three ids, with an optional warehouse and DocEntry. The result gives one line result
 * per line with required, allocated and shortage quantities and an outcome, plus overall counts
 * and flags.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Reservation.WoReservation;

public class WoPreAssignLineKeyDto
{
    /// <summary>
    /// WorkOrderId must be at least 1, while the position and line ids may be 0.
    /// </summary>
    [Range(1, int.MaxValue)]
    public required int WorkOrderId { get; set; }

    [Range(0, int.MaxValue)]
    public required int WorkOrderPositionId { get; set; }

    [Range(0, int.MaxValue)]
    public required int BomLineId { get; set; }
}

public class WoPreAssignRequestDto
{
    /// <summary>
    /// Required with MinLength(1) rejects a null or empty list. The Range checks inside each line
    /// key run only if the validator used descends into list items.
    /// </summary>
    [Required]
    [MinLength(1)]
    public required IReadOnlyList<WoPreAssignLineKeyDto> Lines { get; set; }

    [StringLength(20)]
    public string? PriorityWarehouseCode { get; set; }

    public int? DocEntry { get; set; }
}

public class WoPreAssignResultDto
{
    public required IReadOnlyList<WoPreAssignLineResultDto> Lines { get; set; }
    public required int AllocationCount { get; set; }
    public required int DocEntry { get; set; }
    public required bool NotAssignedBatchNumbers { get; set; }
}

public class WoPreAssignLineResultDto
{
    public required int WorkOrderId { get; set; }
    public required int WorkOrderPositionId { get; set; }
    public required int BomLineId { get; set; }
    public string? ItemCode { get; set; }
    public string? UnitOfMeasure { get; set; }
    /// <summary>
    /// Required, Allocated and Shortage are separate stored values; nothing here computes Shortage
    /// from the other two.
    /// </summary>
    public required decimal Required { get; set; }
    public required decimal Allocated { get; set; }
    public required decimal Shortage { get; set; }
    public required WoPreAssignOutcome Outcome { get; set; }
    public string? ReasonKey { get; set; }
}
