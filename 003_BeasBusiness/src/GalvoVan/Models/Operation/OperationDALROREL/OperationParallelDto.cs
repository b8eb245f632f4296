/*
 * Holds every field of one parallel-resource position of an operation and reuses the property
 * names of the OperationTUPADB table model. The differences are IsActive, ParallelPositionId, and
 * the Description, BitmapId and ColorId fields, which have no column in that model.
 */
namespace BeasBusiness.Models.Operation.OperationDALROREL;

/// <summary>
/// Overwrite DTOs for parallel resources.
/// These contain ALL fields of the SAP table (editable + read-only) because
/// the overwrite pattern only sends changed fields as a Dictionary.
/// </summary>
public class OperationParallelDto
{
    /// <summary>
    /// Both key values are required members, so an object initializer that leaves out OperationCode
    /// or ParallelPositionId does not compile.
    /// </summary>
    public required string OperationCode { get; set; }
    public required int ParallelPositionId { get; set; }
    public string? ResourceType { get; set; }
    public int? SortPosition { get; set; }
    /// <summary>
    /// The table stores AKTIV as a nullable int, where 1 or null means active; here it is a plain
    /// bool that reads false when never set.
    /// </summary>
    public bool IsActive { get; set; }
    public string? ToolCode { get; set; }
    public string? Description { get; set; }
    public string? BitmapId { get; set; }
    public int? ColorId { get; set; }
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

    // UDF fields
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

    // Read-only
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
