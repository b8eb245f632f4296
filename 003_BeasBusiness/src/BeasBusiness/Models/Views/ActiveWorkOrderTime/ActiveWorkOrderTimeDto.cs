/*
 * Holds one running time booking as a flat row: the booking, the person and resource it runs on,
 * the operation, and the production and sales order context. It is plain properties with no logic;
 * apart from the required BookingId and the Mde flag, every field is nullable, so consumers must
 * expect nulls wherever the row has no value.
 */
namespace BeasBusiness.Models.Views.ActiveWorkOrderTime;

/// <summary>
/// Running time bookings (bookings without end time).
/// </summary>
public class ActiveWorkOrderTimeDto
{
    /// <summary>
    /// Typed as double, not int, so code that compares or keys on it must not assume an integral
    /// value.
    /// </summary>
    public required double BookingId { get; set; }
    /// <summary>Personnel code.</summary>
    public string? PersonnelId { get; set; }
    /// <summary>
    /// Three name parts sit beside PersonnelDisplayName; nothing here derives the display name from
    /// the parts, so each is set on its own.
    /// </summary>
    public string? PersonnelName1 { get; set; }
    public string? PersonnelName2 { get; set; }
    public string? PersonnelName3 { get; set; }
    public string? PersonnelDisplayName { get; set; }
    public string? Remark { get; set; }
    /// <summary>
    /// Document, line and position identifiers are all nullable, so a booking row can arrive
    /// without them.
    /// </summary>
    public int? DocEntry { get; set; }
    public int? LineNumber { get; set; }
    public int? PosId { get; set; }
    public string? ResourceId { get; set; }
    public string? ResourceDescription { get; set; }
    public string? OperationDescription { get; set; }
    public int? OperationColorId { get; set; }
    public string? OperationBitmapName { get; set; }
    public string? OperationPositionText { get; set; }
    /// <summary>Part booking.</summary>
    public bool Mde { get; set; }
    /// <summary>
    /// Created and modified audit fields are nullable and never filled in by this type.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
    public string? TimeTypeId { get; set; }
    public string? BatchNumber { get; set; }
    public string? Barcode { get; set; }
    public string? Type { get; set; }
    /// <summary>Production order item with its description.</summary>
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    /// <summary>Production order type.</summary>
    public string? WorkOrderType { get; set; }
    public string? SalesOrder { get; set; }
    public DateTime? OrderDate { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public string? CustomerName { get; set; }
    /// <summary>The open quantity on the booked position.</summary>
    public decimal? QuantityConsumption { get; set; }
    public string? UnitOfMeasure { get; set; }
    public string? AdditionalText { get; set; }
    /// <summary>Production order drawing number.</summary>
    public string? DrawingNumber { get; set; }
    /// <summary>Production order version.</summary>
    public string? Version { get; set; }
    public string? Project { get; set; }
    public string? ShortVariant { get; set; }
    public int? VariantRoutingIndex { get; set; }
    /// <summary>Good rework quantity.</summary>
    public decimal? QuantityGoodRm { get; set; }
    /// <summary>Bad rework quantity.</summary>
    public decimal? QuantityBadRm { get; set; }
    /// <summary>
    /// Kept apart from UnitOfMeasure above; the two are not tied together here, so check which one
    /// a consumer reads.
    /// </summary>
    public string? Unit { get; set; }
    public int? WkzPosId { get; set; }
    public int? Pos2Id { get; set; }
    /// <summary>Branch id.</summary>
    public int? BranchId { get; set; }
    public string? BranchName { get; set; }
    public string? Din { get; set; }
    public string? RawMaterialId { get; set; }
    public string? MatchCode { get; set; }
    public string? GroupCode { get; set; }
}
