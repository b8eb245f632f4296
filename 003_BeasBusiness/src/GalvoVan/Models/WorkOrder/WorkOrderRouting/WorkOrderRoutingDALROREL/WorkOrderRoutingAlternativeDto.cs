/*
 * Holds one record keyed by DocEntry, LineNumber, PosId and AlternativePositionId; every other
 * value is optional, and null marks a value that was not supplied. The four keys are `required`,
 * so an object initializer must set them. Their Range attributes take effect only when
 * DataAnnotations validation is run over the object, because the class itself checks nothing.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;

public class WorkOrderRoutingAlternativeDto
{
    /// <summary>
    /// The lower bound of 1 means a DocEntry set to 0, the int default, fails validation. The three
    /// keys below accept 0.
    /// </summary>
    [Range(1, int.MaxValue)] public required int DocEntry { get; set; }

    [Range(0, int.MaxValue)] public required int LineNumber { get; set; }

    [Range(0, int.MaxValue)] public required int PosId { get; set; }

    [Range(0, int.MaxValue)] public required int AlternativePositionId { get; set; }

    public string? ResourceType { get; set; }

    public int? SortPosition { get; set; }

    /// <summary>
    /// This is not nullable, so it reads false when left unset, unlike the optional fields around
    /// it.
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

    public decimal? QuantityScrap { get; set; }

    public int? CapacityPlanning { get; set; }

    public int? ApsView { get; set; }

    public decimal? MarginalCostPerMinute { get; set; }

    public decimal? FullCostPerMinute { get; set; }

    public decimal? TimeTypeGkPercent { get; set; }

    public decimal? TimeTypeVkPercent { get; set; }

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
    /// The fifteen UDF strings carry no length limit or other attribute, so a string of any length
    /// passes validation of this type.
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
    /// The audit values carry no attributes and are optional like the rest.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
