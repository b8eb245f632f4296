/*
 * Public flat reservation line carrying every mapped column of ReservationDB except the Item
 * navigation. It adds fields with no column there: base document number and text, work order ids,
 * a second batch field, reserved quantity, item master fields, stock figures and a bin-lock flag.
 * Those extras stay at their defaults unless the code that builds the DTO sets them. Range
 * attributes on the key take effect only when data annotations are validated.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Reservation;

/// <summary>
/// Flat reservation row plus cached item master fields.
/// </summary>
public class ReservationDto
{
    /// <summary>
    /// A DocEntry of 0 fails this range, while a LineNumber of 0 passes its own.
    /// </summary>
    [Range(1, int.MaxValue)]
    public required int DocEntry { get; set; }

    [Range(0, int.MaxValue)]
    public required int LineNumber { get; set; }

    public DateTime? DocDate { get; set; }

    public string? ReservationType { get; set; }

    public string? BaseType { get; set; }

    public int? BaseDocEntry { get; set; }

    public int? BaseDocNum { get; set; }

    public string? BaseDocNumText { get; set; }

    public int? BaseWorkOrderId { get; set; }

    public int? LinkWorkOrderId { get; set; }

    public int? BaseLineNum { get; set; }

    public int? BaseLineNum2 { get; set; }

    public string? ItemCode { get; set; }

    public string? WarehouseCode { get; set; }

    /// <summary>
    /// BatchNum mirrors the entity column; BatchNumber below has no column in ReservationDB and is
    /// filled separately.
    /// </summary>
    public string? BatchNum { get; set; }

    public string? BatchNumber { get; set; }

    public string? BinCode { get; set; }

    public string? Rfid { get; set; }

    public decimal? Quantity { get; set; }

    /// <summary>
    /// ReservedQuantity sits beside Quantity but has no backing column.
    /// </summary>
    public decimal? ReservedQuantity { get; set; }

    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }

    public string? PersonId { get; set; }

    public string? UserId { get; set; }

    public string? StationId { get; set; }

    public DateTime? Lifetime { get; set; }

    public string? LinkType { get; set; }

    public int? LinkDocEntry { get; set; }

    public int? LinkLineNum { get; set; }

    public decimal? SetQuantity { get; set; }

    public string? SupplierBatch { get; set; }

    public int? LinkLineNum2 { get; set; }

    public string? Version { get; set; }

    public string? DistNumber { get; set; }

    public int? SysNumber { get; set; }

    public string? CreatedBy { get; set; }

    public int? InternalKey { get; set; }

    public int? ExternalKey { get; set; }

    public string? InvLockLevel { get; set; }

    public decimal? Price { get; set; }

    public decimal? QuantityPicked { get; set; }

    public decimal? QuantityOrigReserved { get; set; }

    /// <summary>
    /// The Item* strings copy item master fields flat into the row, so a reader needs no Item
    /// object.
    /// </summary>
    public string? ItemName { get; set; }

    public string? ItemUom { get; set; }

    public string? ItemMatchCode { get; set; }

    public string? ItemRawMaterial { get; set; }

    public string? ItemDrawingNumber { get; set; }

    public string? ItemDinStandard { get; set; }

    /// <summary>
    /// OnHand, Requirement, ReservedForEntry and ReservedTotal are nullable, so an unset figure
    /// stays null rather than reading as zero.
    /// </summary>
    public decimal? OnHand { get; set; }

    public decimal? Requirement { get; set; }

    public decimal? ReservedForEntry { get; set; }

    public decimal? ReservedTotal { get; set; }

    public string? BatchStatus { get; set; }

    /// <summary>
    /// BinLocked is a plain bool, so it reads false unless it is set.
    /// </summary>
    public bool BinLocked { get; set; }
}
