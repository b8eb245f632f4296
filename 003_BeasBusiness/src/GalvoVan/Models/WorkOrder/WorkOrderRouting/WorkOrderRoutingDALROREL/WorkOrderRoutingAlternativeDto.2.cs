/*
 * Carries one alternative position of a work-order routing line as settable properties. The four
 * key integers are marked required, so every object initializer must assign them, and their range
 * attributes reject a DocEntry below 1 and negative values for the other three keys. Those ranges
 * act only when an annotation validator checks the object. IsActive is the only other non-nullable
 * property, so every other property left unset stays null rather than becoming zero.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;

public class WorkOrderRoutingAlternativeDto
{
    /// <summary>
    /// Range does nothing by itself. It fails a value only when something such as
    /// Validator.TryValidateObject with validateAllProperties set to true, or MVC model validation,
    /// inspects this object. A DocEntry assigned 0 compiles because required only forces an
    /// assignment, and this check is what rejects it.
    /// </summary>
    [Range(1, int.MaxValue)]
    public required int DocEntry { get; set; }

    /// <summary>
    /// Unlike DocEntry, this key and the next two accept 0, so only negative values fail.
    /// </summary>
    [Range(0, int.MaxValue)]
    public required int LineNumber { get; set; }

    [Range(0, int.MaxValue)]
    public required int PosId { get; set; }

    [Range(0, int.MaxValue)]
    public required int AlternativePositionId { get; set; }

    /// <summary>
    /// Nothing from here down carries a range, required marker or length limit, so annotation
    /// validation accepts any value, including strings of any length.
    /// </summary>
    public string? ResourceType { get; set; }
    public int? SortPosition { get; set; }
    /// <summary>
    /// IsActive is a plain bool, so an object built without setting it reads as false and cannot
    /// show that the value was never supplied.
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
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
