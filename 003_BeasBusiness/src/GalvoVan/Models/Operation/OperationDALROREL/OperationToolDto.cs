/*
 * Holds every field of one tool position of an operation and reuses the OperationTUPADB property
 * names, including the ToolPositionId key. It adds ToolTypeId, Description, CapacityPlanning and
 * ApsView, none of which has a column in that model.
 */
namespace BeasBusiness.Models.Operation.OperationDALROREL;

/// <summary>
/// Overwrite DTOs for tool resources (with CapacityPlanning + ApsView).
/// </summary>
public class OperationToolDto
{
    /// <summary>
    /// OperationCode and ToolPositionId are required members, so both must be set in any object
    /// initializer.
    /// </summary>
    public required string OperationCode { get; set; }
    public required int ToolPositionId { get; set; }
    public string? ResourceType { get; set; }
    public int? SortPosition { get; set; }
    /// <summary>
    /// A bool in place of the table's nullable AKTIV, where 1 or null counts as active; an unset
    /// value reads false.
    /// </summary>
    public bool IsActive { get; set; }
    public string? ToolCode { get; set; }
    public string? ToolTypeId { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Both are nullable ints, unlike the bool used for IsActive, so null stays distinct from zero.
    /// </summary>
    public int? CapacityPlanning { get; set; }
    public int? ApsView { get; set; }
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
