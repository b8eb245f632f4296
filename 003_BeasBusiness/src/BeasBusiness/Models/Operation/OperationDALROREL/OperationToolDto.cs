/*
 * Public transfer shape for one OperationTUPADB row, with the same composite key and columns, the
 * navigations left out, and Active recast as bool IsActive. ToolTypeId and Description are added
 * although the entity has no columns for them. The required modifiers force every object
 * initializer to set both key parts.
 */
namespace BeasBusiness.Models.Operation.OperationDALROREL;

public class OperationToolDto
{
    // Composite key
    public required string OperationCode { get; set; }
    /// <summary>
    /// Together with OperationCode this identifies the row; an int would default to 0, but required
    /// stops an initializer from leaving it unset.
    /// </summary>
    public required int ToolPositionId { get; set; }

    // Classification
    public string? ResourceType { get; set; }
    public int? SortPosition { get; set; }
    /// <summary>
    /// IsActive is false unless set, so a DTO built without it reads as inactive.
    /// </summary>
    public bool IsActive { get; set; }

    // Tool
    public string? ToolCode { get; set; }
    public string? ToolTypeId { get; set; }
    public string? Description { get; set; }

    // Quantities
    public int? Quantity { get; set; }
    public decimal? SetupTime { get; set; }
    public decimal? ProcessTime { get; set; }
    public decimal? QuantityPer { get; set; }
    public int? QuantityTimePer { get; set; }

    // Additional
    public string? AdditionalInfo { get; set; }
    public decimal? Count { get; set; }
    public decimal? Yield { get; set; }

    // Time Type
    public string? TimeTypeId { get; set; }

    // Dwell Time
    public int? WaitTime { get; set; }
    public int? WaitTimeType { get; set; }

    // Utilization
    public decimal? Share { get; set; }
    public int? Alternative { get; set; }

    // Work Center
    public string? WorkGroupType { get; set; }

    // Optimization
    public int? OptimizedId { get; set; }
    public int? IgnoreOwnResourcePrice { get; set; }
    public int? AllowManualChange { get; set; }

    // UDFs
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

    // SAP Metadata
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
