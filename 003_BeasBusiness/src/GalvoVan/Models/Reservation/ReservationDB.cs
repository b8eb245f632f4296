/*
 * Maps one row of the BEAS_RESERVATION_LINE table to an Entity Framework Core entity, and every
 * column except the two-part key is nullable. The class attributes register it as a read-only
 * permission resource under "reservation-lines" and as an auditable "Reservation" entity. Other
 * code reaches the item master through the Item navigation, which is joined on ItemCode.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Reservation;

/// <summary>
///     Database entity for BEAS_RESERVATION_LINE table.
/// </summary>
[PermissionResource("reservation-lines", Category = "Production", Module = "Operations", ReadOnly = true)]
[Auditable("Reservation", Category = "Production")]
[Table("BEAS_RESERVATION_LINE")]
[PrimaryKey(nameof(DocEntry), nameof(LineNumber))]
internal class ReservationDB
{
    /// <summary>
    /// DocEntry and LineNum together form the primary key. Both the class-level PrimaryKey
    /// attribute and Key here declare it, and Order 0 puts DocEntry first in the key.
    /// </summary>
    [Key]
    [Column("DocEntry", Order = 0)]
    public required int DocEntry { get; set; }

    /// <summary>
    /// LineNumber only has to be unique within one DocEntry, because the pair identifies a row and
    /// this value alone does not.
    /// </summary>
    [Key]
    [Column("LineNum", Order = 1)]
    public required int LineNumber { get; set; }

    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    /// <summary>
    /// StringLength(1) limits the type to a single character, both for validation and for the
    /// mapped column width.
    /// </summary>
    [Column("RESERVATIONTYPE")]
    [StringLength(1)]
    public string? ReservationType { get; set; }

    [Column("BASE_TYPE")]
    [StringLength(20)]
    public string? BaseType { get; set; }

    [Column("BASE_DOCENTRY")]
    public int? BaseDocEntry { get; set; }

    [Column("BASE_LINENUM")]
    public int? BaseLineNum { get; set; }

    [Column("BASE_LINENUM2")]
    public int? BaseLineNum2 { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    /// <summary>
    /// EF Core loads this through the ItemCode foreign key. The null! initializer only quiets the
    /// compiler, so the property holds an item only after EF Core has loaded or included it.
    /// </summary>
    [ForeignKey(nameof(ItemCode))] internal virtual ItemDB Item { get; set; } = null!;

    [Column("WhsCode")]
    [StringLength(20)]
    public string? WarehouseCode { get; set; }

    [Column("BatchNum")]
    [StringLength(40)]
    public string? BatchNum { get; set; }

    [Column("BINCODE")]
    [StringLength(228)]
    public string? BinCode { get; set; }

    [Column("RFID")]
    [StringLength(40)]
    public string? Rfid { get; set; }

    /// <summary>
    /// Precision(19, 6) allows 19 digits in total with 6 after the point, so the whole part can
    /// have at most 13 digits, as in 1234567890123.123456.
    /// </summary>
    [Column("Quantity")]
    [Precision(19, 6)]
    public decimal? Quantity { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }

    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersonId { get; set; }

    [Column("USER_ID")]
    [StringLength(25)]
    public string? UserId { get; set; }

    [Column("STATION_ID")]
    [StringLength(50)]
    public string? StationId { get; set; }

    [Column("LIFETIME")]
    public DateTime? Lifetime { get; set; }

    [Column("LINK_TYPE")]
    [StringLength(20)]
    public string? LinkType { get; set; }

    [Column("LINK_DOCENTRY")]
    public int? LinkDocEntry { get; set; }

    [Column("LINK_LINENUM")]
    public int? LinkLineNum { get; set; }

    [Column("SETQUANTITY")]
    [Precision(19, 6)]
    public decimal? SetQuantity { get; set; }

    [Column("SUPPLIERBATCH")]
    [StringLength(40)]
    public string? SupplierBatch { get; set; }

    [Column("LINK_LINENUM2")]
    public int? LinkLineNum2 { get; set; }

    [Column("Version")]
    [StringLength(20)]
    public string? Version { get; set; }

    [Column("DistNumber")]
    [StringLength(40)]
    public string? DistNumber { get; set; }

    [Column("SysNumber")]
    public int? SysNumber { get; set; }

    [Column("CreatedBy")]
    [StringLength(20)]
    public string? CreatedBy { get; set; }

    [Column("InternalKey")]
    public int? InternalKey { get; set; }

    [Column("ExternalKey")]
    public int? ExternalKey { get; set; }

    [Column("InvLockLevel")]
    [StringLength(1)]
    public string? InvLockLevel { get; set; }

    [Column("Price")]
    [Precision(19, 6)]
    public decimal? Price { get; set; }

    [Column("QuantityPicked")]
    [Precision(19, 6)]
    public decimal? QuantityPicked { get; set; }

    /// <summary>
    /// Stored with the same 19,6 precision as Quantity, SetQuantity, Price and QuantityPicked.
    /// </summary>
    [Column("QuantityOrigReserved")]
    [Precision(19, 6)]
    public decimal? QuantityOrigReserved { get; set; }
}
