/*
 * Entity Framework Core mapping for one line of BEAS_RESERVATION_LINE, identified by the pair
 * DocEntry and LineNumber. It joins the item master through ItemCode and records where stock sits:
 * warehouse, batch, bin and RFID. It also holds how much is reserved, set, picked and originally
 * reserved. A base document and a linked document are each referenced by type, entry and up to two
 * line numbers. The resource is registered as read-only for permissions and tagged "Reservation"
 * for auditing.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Item;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Reservation;

[PermissionResource("reservation-lines", Category = "Production", Module = "Operations", ReadOnly = true)]
[Table("BEAS_RESERVATION_LINE")]
[PrimaryKey(nameof(DocEntry), nameof(LineNumber))]
[Auditable("Reservation", Category = "Production")]
internal class ReservationDB
{
    /// <summary>
    /// The composite key is declared twice: by PrimaryKey on the class and by Key with a Column
    /// Order on each property. Both list DocEntry before LineNumber, so keep them matched.
    /// </summary>
    [Key]
    [Column("DocEntry", Order = 0)]
    public required int DocEntry { get; set; }

    [Key]
    [Column("LineNum", Order = 1)]
    public required int LineNumber { get; set; }

    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    /// <summary>
    /// Limited to one character, as is InvLockLevel further down.
    /// </summary>
    [Column("RESERVATIONTYPE")]
    [StringLength(1)]
    public string? ReservationType { get; set; }

    [Column("BASE_TYPE")]
    [StringLength(20)]
    public string? BaseType { get; set; }

    /// <summary>
    /// The BASE_* columns here and the LINK_* columns below each describe a document reference as a
    /// type string, an entry and up to two line numbers. All are nullable, so a line can carry
    /// either reference, both or neither.
    /// </summary>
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
    /// Navigation to ItemDB through the ItemCode foreign key. It is internal, so code outside the
    /// assembly sees only ItemCode. It holds a value only when EF Core loads the related item, and
    /// a null ItemCode leaves it null.
    /// </summary>
    [ForeignKey(nameof(ItemCode))]
    internal virtual ItemDB? Item { get; set; }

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
    /// Precision(19, 6) keeps up to 13 digits before and 6 after the decimal point, e.g.
    /// 1234567890123.123456. SetQuantity, Price, QuantityPicked and QuantityOrigReserved use the
    /// same precision.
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

    /// <summary>
    /// SysNumber is an int beside the string DistNumber, so a batch can be given by either value;
    /// nothing here keeps the two consistent.
    /// </summary>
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

    [Column("QuantityOrigReserved")]
    [Precision(19, 6)]
    public decimal? QuantityOrigReserved { get; set; }
}
