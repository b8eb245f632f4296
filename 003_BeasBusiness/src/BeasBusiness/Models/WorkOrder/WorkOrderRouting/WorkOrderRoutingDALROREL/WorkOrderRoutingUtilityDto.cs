/*
 * Carries one utility row of a work order routing operation, located by DocEntry, LineNumber,
 * PosId and UtilityPositionId, together with times, quantities, cost rates, fifteen free-text
 * fields and audit stamps. The four locating values are required members, so an object initializer
 * that omits any of them does not compile.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;

public class WorkOrderRoutingUtilityDto
{
    /// <summary>
    /// Range rules take effect only when data annotation validation runs; DocEntry must be at least
    /// 1, so 0 fails, while a LineNumber, PosId or UtilityPositionId of 0 passes.
    /// </summary>
    [Range(1, int.MaxValue)]
    public required int DocEntry { get; set; }

    [Range(0, int.MaxValue)]
    public required int LineNumber { get; set; }

    [Range(0, int.MaxValue)]
    public required int PosId { get; set; }

    [Range(0, int.MaxValue)]
    public required int UtilityPositionId { get; set; }

    public string? ResourceType { get; set; }
    public int? SortPosition { get; set; }
    public bool IsActive { get; set; }
    public string? ToolCode { get; set; }
    public string? ToolTypeId { get; set; }
    public string? Description { get; set; }
    public string? DrawingNumber { get; set; }
    /// <summary>
    /// Quantity is a whole number while Count, Yield and QuantityPer are decimals, so only the
    /// latter can hold fractional amounts.
    /// </summary>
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
    /// UDF fields carry no length limit or validation in this DTO.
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
    /// Audit fields are optional; nothing here sets them.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
