using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Reservation;

/// <summary>
/// API shape of a reservation line. On top of the table columns it carries joined display fields,
/// which are ItemName, ItemUom, OnHand, BatchStatus and BinLocked. None of these has a column in
/// ReservationDB, so they are dropped on write.
/// </summary>
public class ReservationDto
{
    /// <summary>
    /// DocEntry has to be at least 1, while LineNumber may be 0, so the first line of a document is
    /// numbered 0.
    /// </summary>
    [Range(1, int.MaxValue)]
    public required int DocEntry { get; set; }

    [Range(0, int.MaxValue)]
    public required int LineNumber { get; set; }

    public DateTime? DocDate { get; set; }

    public string? ReservationType { get; set; }

    public string? BaseType { get; set; }

    public int? BaseDocEntry { get; set; }

    public int? BaseLineNum { get; set; }

    public int? BaseLineNum2 { get; set; }

    public string? ItemCode { get; set; }

    public string? WarehouseCode { get; set; }

    public string? BatchNum { get; set; }

    public string? BinCode { get; set; }

    public string? Rfid { get; set; }

    public decimal? Quantity { get; set; }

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
    ///     Item name — joined for display in diagnostic UIs (e.g. the
    ///     pre-assign conflict popup). Null when no matching item.
    /// </summary>
    public string? ItemName { get; set; }

    /// <summary>
    ///     Inventory UoM — joined for display next to quantity. Null when
    ///     the item has none configured.
    /// </summary>
    public string? ItemUom { get; set; }

    /// <summary>
    ///     On-hand stock of (ItemCode, WarehouseCode) — joined for
    ///     diagnostic display. Null when the item or warehouse doesn't
    ///     match an OIBT row. Useful in the WO right panel to show how
    ///     much is actually available alongside the reserved quantity.
    /// </summary>
    public decimal? OnHand { get; set; }

    /// <summary>
    ///     OBTN.Status raw text — joined for diagnostic display. Null
    ///     when no batch was passed in or the batch isn't in OBTN.
    /// </summary>
    public string? BatchStatus { get; set; }

    /// <summary>
    ///     True when OIBT.Locked is "Y" for the
    ///     (ItemCode, Warehouse, BatchNum, BinCode) tuple. Ignored for
    ///     batchless and BinCode-less reservations — those have no OIBT
    ///     row to read the flag from.
    /// </summary>
    public bool BinLocked { get; set; }
}
