/*
 * Carries one parallel position of an operation with the same members and types as
 * OperationAlternativeDto, except that ParallelPositionId takes the place of
 * AlternativePositionId. Nothing links the two types, so keeping their members alike is done by
 * hand.
 */
namespace BeasBusiness.Models.Operation.OperationDALROREL;

public class OperationParallelDto
{
    public required string OperationCode { get; set; }

    /// <summary>
    /// Together with OperationCode, this is one of the only two members an object initializer must
    /// set.
    /// </summary>
    public required int ParallelPositionId { get; set; }
    public string? ResourceType { get; set; }
    public int? SortPosition { get; set; }
    public bool IsActive { get; set; }
    public string? ToolCode { get; set; }
    public string? Description { get; set; }
    public string? BitmapId { get; set; }
    public int? ColorId { get; set; }
    /// <summary>
    /// As in the alternative DTO, this is an int, so a decimal quantity from OperationDB such as
    /// 2.5 loses its fraction when copied here.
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
    /// The audit members are plain nullable values that this class never fills, so they stay null
    /// unless the code creating the object sets them.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
