/*
 * Maps BEAS_FTSTMP clock-in and clock-out bookings to an EF Core entity keyed by BookingId. The
 * class attributes exclude it from having its own permission resource, deferring to 'work-orders',
 * and from auditing, because the table is itself the operational record. Rows tie to a work order
 * and position only through the DocEntry, LineNumber and PosId values, as no navigation is
 * declared.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WorkOrder.WorkOrderTimeStamp;

[Table("BEAS_FTSTMP")]
[PrimaryKey(nameof(BookingId))]
[NoPermissionResource("Covered by 'work-orders'")]
[NotAuditable("High-frequency operator clock-in/out events; audit would flood the log and BEAS_FTSTMP is the operational record itself.")]
internal class WorkOrderTimeStampDB
{
    /// <summary>
    /// The key is a double, so lookups rely on exact floating-point equality with the stored
    /// booking number.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Key]
    [Column("BUCHNR_ID")]
    public double BookingId { get; set; }
    [Column("APLATZ_ID")]
    [StringLength(20)]
    public string? ResourceId { get; set; }
    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersonnelId { get; set; }
    [Column("AB")]
    public DateTime? ClosedAt { get; set; }
    [Column("BEM")]
    [StringLength(254)]
    public string? Remark { get; set; }
    [Column("BELNR_ID")]
    public int? DocEntry { get; set; }
    [Column("BELPOS_ID")]
    public int? LineNumber { get; set; }
    [Column("POS_ID")]
    public int? PosId { get; set; }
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
    [Column("TIMETYPE_ID")]
    [StringLength(20)]
    public string? TimeTypeId { get; set; }
    [Column("BatchNum")]
    [StringLength(50)]
    public string? BatchNumber { get; set; }
    [Column("BarCode")]
    [StringLength(50)]
    public string? Barcode { get; set; }
    [Column("TYP")]
    [StringLength(30)]
    public string? Type { get; set; }
    [Column("WKZPOS_ID")]
    public int? WkzPosId { get; set; }
    [Column("POS2_ID")]
    public int? Pos2Id { get; set; }
    /// <summary>
    /// Precision 19,6 keeps up to six decimal places in the EF model, for example 12.345678.
    /// </summary>
    [Column("MENGE_GUT_RM")]
    [Precision(19, 6)]
    public decimal? QuantityGoodRm { get; set; }
    [Column("MENGE_SCHLECHT_RM")]
    [Precision(19, 6)]
    public decimal? QuantityBadRm { get; set; }
    [Column("BPLId")]
    public int? BranchId { get; set; }
    [Column("BPLName")]
    [StringLength(100)]
    public string? BranchName { get; set; }
    /// <summary>
    /// Without a Column attribute, EF Core maps this to a column named TakeoverFlag by convention.
    /// </summary>
    public bool? TakeoverFlag { get; set; }
}
