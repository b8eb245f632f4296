/*
 * Maps the full BEAS_FTSTMP row for operator clock-in and clock-out records; every column except
 * the key is nullable. A stamping links a personnel ID and a resource to a work order document,
 * line and position. It also carries a remark, time type, batch, barcode, branch and good and bad
 * quantities. Creation and modification stamps are plain columns here, since the class is excluded
 * from auditing.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WorkOrder.WorkOrderTimeStamp;

/// <summary>Mapping of BEAS_FTSTMP (time stamping header).</summary>
[Table("BEAS_FTSTMP")]
[PrimaryKey(nameof(BookingId))]
[NotAuditable("High-frequency operator clock-in/out events; audit would flood the log and BEAS_FTSTMP is the operational record itself.")]
[NoPermissionResource("Covered by 'work-orders'")]
internal class WorkOrderTimeStampDB
{
    [Key]
    [Column("BUCHNR_ID")]
    public double BookingId { get; set; }

    [Column("APLATZ_ID")]
    [StringLength(20)]
    public string? ResourceId { get; set; }

    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersonnelId { get; set; }

    /// <summary>
    /// AB is mapped here as ClosedAt, while WorkOrderTimeReceiptDB maps the same column as
    /// StartDate.
    /// </summary>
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
    /// Precision(19, 6) keeps six decimal places, so a quantity such as 12.345678 is stored without
    /// rounding.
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
    /// It has no Column attribute, so it maps by convention to a column named TakeoverFlag.
    /// </summary>
    public bool? TakeoverFlag { get; set; }
}
