/*
 * Carries one tool row of a work-order routing operation, keyed like the BEAS_FTAPL_WKZ entity by
 * document entry, line number, operation position and tool position. Compared with the
 * parallel-position DTO, it adds a tool type id, a drawing number, and cost, operating-time and
 * W/K time-type percentage fields that the entity also stores. The four key fields must be set in
 * every initializer; all other fields are optional.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;

public class WorkOrderRoutingToolDto
{
    /// <summary>
    /// DocEntry needs at least 1, while LineNumber, PosId and ToolPositionId accept 0. These rules
    /// are checked only when DataAnnotations validation runs.
    /// </summary>
    [Range(1, int.MaxValue)]
    public required int DocEntry { get; set; }
    [Range(0, int.MaxValue)]
    public required int LineNumber { get; set; }
    [Range(0, int.MaxValue)]
    public required int PosId { get; set; }
    [Range(0, int.MaxValue)]
    public required int ToolPositionId { get; set; }

    public string? ResourceType { get; set; }
    public int? SortPosition { get; set; }
    /// <summary>
    /// IsActive is non-nullable, so an unset value reads as false even where the entity's Active
    /// column is null.
    /// </summary>
    public bool IsActive { get; set; }
    public string? ToolCode { get; set; }
    public string? ToolTypeId { get; set; }

    public string? Description { get; set; }
    public string? DrawingNumber { get; set; }
    public int? Quantity { get; set; }
    public decimal? SetupTime { get; set; }
    public decimal? ProcessTime { get; set; }
    public decimal? QuantityPer { get; set; }
    public int? QuantityTimePer { get; set; }
    public string? AdditionalInfo { get; set; }
    public decimal? Count { get; set; }
    public decimal? Yield { get; set; }
    public string? TimeTypeId { get; set; }
    public int? WaitTime { get; set; }
    public int? WaitTimeType { get; set; }
    public decimal? Share { get; set; }
    public int? Alternative { get; set; }
    public string? WorkGroupType { get; set; }
    public int? OptimizedId { get; set; }
    public int? IgnoreOwnResourcePrice { get; set; }
    public int? AllowManualChange { get; set; }
    public decimal? QuantityScrap { get; set; }
    public int? CapacityPlanning { get; set; }
    public int? ApsView { get; set; }
    public decimal? MarginalCostPerMinute { get; set; }
    public decimal? FullCostPerMinute { get; set; }
    public decimal? TimeTypeGkPercent { get; set; }
    public decimal? TimeTypeVkPercent { get; set; }
    /// <summary>
    /// DeterminedTime through KTimeTypeVkPercent match entity columns of the same names. The
    /// decimals among them have no Precision rule here, so digits beyond the sixth decimal pass
    /// this type but cannot be stored at that precision.
    /// </summary>
    public int? DeterminedTime { get; set; }
    public string? WTimeTypeId { get; set; }
    public string? KTimeTypeId { get; set; }
    public int? CostPer { get; set; }
    public decimal? CostCenter { get; set; }
    public decimal? OperatingDuration { get; set; }
    public decimal? OperatingTime { get; set; }
    public decimal? MaintenanceCost { get; set; }
    public decimal? MaintenanceCostPer { get; set; }
    public decimal? TimeCostGk { get; set; }
    public decimal? TimeCostVk { get; set; }
    public int? TimeCostTimePer { get; set; }
    public decimal? WTimeTypeGkPercent { get; set; }
    public decimal? WTimeTypeVkPercent { get; set; }
    public decimal? KTimeTypeGkPercent { get; set; }
    public decimal? KTimeTypeVkPercent { get; set; }
    public decimal? GoodQuantity { get; set; }
    public decimal? GoodQuantityRu { get; set; }
    public decimal? ScrapQuantityActual { get; set; }
    public decimal? ScrapQuantityActualRu { get; set; }
    public int? ReceiptCount { get; set; }
    public decimal? WorkTime { get; set; }
    public decimal? TimeGrade { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    /// <summary>
    /// The UDF strings have no length rule here, while the entity allows 100 characters for UDF1 to
    /// UDF4 and 50 for the rest. Longer text therefore passes this type's validation but exceeds
    /// the column width.
    /// </summary>
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public string? UDF5 { get; set; }
    public string? UDF6 { get; set; }
    public string? UDF7 { get; set; }
    public string? UDF8 { get; set; }
    public string? UDF9 { get; set; }
    public string? UDF10 { get; set; }
    public string? UDF11 { get; set; }
    public string? UDF12 { get; set; }
    public string? UDF13 { get; set; }
    public string? UDF14 { get; set; }
    public string? UDF15 { get; set; }

    /// <summary>
    /// Audit fields are optional and nullable, and this type does not set them.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
