/*
 * Matches OperationToolDto field for field, except that the second key part is UtilityPositionId
 * in place of ToolPositionId; tool code, tool type and description still sit under a Tool heading.
 * Its columns line up with OperationTUPADB, whose second key is ToolPositionId, so a copy from
 * that entity puts the WKZPOS_ID value into UtilityPositionId.
 */
namespace BeasBusiness.Models.Operation.OperationDALROREL;

public class OperationUtilityDto
{
    // Composite key
    public required string OperationCode { get; set; }
    /// <summary>
    /// Like OperationCode this is required, so both key parts must appear in every initializer,
    /// though neither is checked for emptiness or range.
    /// </summary>
    public required int UtilityPositionId { get; set; }

    // Classification
    public string? ResourceType { get; set; }
    public int? SortPosition { get; set; }
    /// <summary>
    /// IsActive is a bool where the matching entity column is a nullable int, so null has to be
    /// mapped to true or false.
    /// </summary>
    public bool IsActive { get; set; }

    // Tool
    public string? ToolCode { get; set; }
    public string? ToolTypeId { get; set; }
    public string? Description { get; set; }

    // Quantities
    public int? Quantity { get; set; }
    /// <summary>
    /// SetupTime, ProcessTime, QuantityPer, Count, Yield and Share stay decimal, so the six decimal
    /// places of the table columns survive the copy.
    /// </summary>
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
