/*
 * Outward shape of a work order operation: its three-part key plus a subset of
 * WorkOrderOperationDB's fields, leaving out Closed and the handling and teardown times.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderOperation;

using global::System.ComponentModel.DataAnnotations;

public class WorkOrderOperationDto
{
    [Range(1, int.MaxValue)]
    public required int DocEntry { get; set; }

    /// <summary>
    /// LineNumber accepts 0, but DocEntry and PosId must be at least 1 when data annotations are
    /// validated.
    /// </summary>
    [Range(0, int.MaxValue)]
    public required int LineNumber { get; set; }

    [Range(1, int.MaxValue)]
    public required int PosId { get; set; }

    public string? Description { get; set; }

    public string? Active { get; set; }

    public string? Bde { get; set; }

    public DateTime? StartDate { get; set; }

    public string? ResourceId { get; set; }

    public decimal? PlannedSetupTime { get; set; }

    public decimal? PlannedRunTime { get; set; }
}
