/*
 * Maps one row of the BEAS_FTAPL table, identified by the three-part key DocEntry, LineNumber and
 * PosId, to an EF Core entity. Besides its plain columns it holds four time-type id strings, each
 * with a TimeTypeDB navigation, and a navigation to its WorkOrderPositionDB. Because the class is
 * internal it stays inside the assembly, and WorkOrderOperationDto carries a subset of its fields
 * outward.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderOperation;

using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.TimeType;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.EntityFrameworkCore;
using global::System.ComponentModel.DataAnnotations;
using global::System.ComponentModel.DataAnnotations.Schema;

/// <summary>
/// [PrimaryKey] defines the composite key and its order (DocEntry, LineNumber, PosId); EF Core
/// needs it because [Key] on several properties does not by itself define a composite key.
/// </summary>
[Table("BEAS_FTAPL")]
[PrimaryKey(nameof(DocEntry), nameof(LineNumber), nameof(PosId))]
[Auditable("WorkOrderOperation", Category = "WorkOrders")]
[NoPermissionResource("Covered by 'work-orders'")]
internal class WorkOrderOperationDB
{
    [Key]
    [Column("BELNR_ID")]
    public int DocEntry { get; set; }

    [Key]
    [Column("BELPOS_ID")]
    public int LineNumber { get; set; }

    [Key]
    [Column("POS_ID")]
    public int PosId { get; set; }

    [Column("BEZ")]
    public string? Description { get; set; }

    /// <summary>
    /// Stored as a bool, while Active and Bde below are one-character strings capped by
    /// StringLength(1).
    /// </summary>
    [Column("ABGKZ")]
    public bool Closed { get; set; }

    [Column("AKTIV")]
    [StringLength(1)]
    public string? Active { get; set; }

    [Column("BDE")]
    [StringLength(1)]
    public string? Bde { get; set; }

    [Column("ANFZEIT")]
    public DateTime? StartDate { get; set; }

    [Column("APLATZ_ID")]
    [StringLength(20)]
    public string? ResourceId { get; set; }

    /// <summary>
    /// Precision(19, 6) on this and the following decimals allows 13 digits before the point and 6
    /// after, so the largest value is 9999999999999.999999.
    /// </summary>
    [Column("THAPLATZ")]
    [Precision(19, 6)]
    public decimal? HandlingTime { get; set; }

    [Column("TEAPLATZ")]
    [Precision(19, 6)]
    public decimal? PlannedRunTime { get; set; }

    [Column("TNAPLATZ")]
    [Precision(19, 6)]
    public decimal? TeardownTime { get; set; }

    [Column("TRAPLATZ")]
    [Precision(19, 6)]
    public decimal? PlannedSetupTime { get; set; }

    [Column("NUTZEN")]
    [Precision(19, 6)]
    public decimal? Utilization { get; set; }

    [Column("ANZAHL")]
    [Precision(19, 6)]
    public decimal? OperationCount { get; set; }

    [Column("MENGE_JE")]
    [Precision(19, 6)]
    public decimal? QuantityPer { get; set; }

    [Column("MENGE_ZEITJE")]
    [Precision(19, 6)]
    public decimal? TimePerQuantity { get; set; }

    [Column("ENDZEIT")]
    public DateTime? EndDate { get; set; }

    [Column("GESAMT_ANFZEIT")]
    public DateTime? TotalStartDate { get; set; }

    [Column("GESAMT_ENDZEIT")]
    public DateTime? TotalEndDate { get; set; }

    [Column("COLORID")]
    public int? ColorId { get; set; }

    [Column("BITMAPNAME")]
    [StringLength(100)]
    public string? BitmapName { get; set; }

    [Column("POS_TEXT")]
    [StringLength(254)]
    public string? PositionText { get; set; }

    [Column("THTIMETYPE_ID")]
    public string? ThTimeTypeId { get; set; }

    [Column("TNTIMETYPE_ID")]
    public string? TnTimeTypeId { get; set; }

    [Column("TRTIMETYPE_ID")]
    public string? TrTimeTypeId { get; set; }

    [Column("TIMETYPE_ID")]
    public string? TimeTypeId { get; set; }

    // Navigation
    public virtual WorkOrderPositionDB? Position { get; set; }
    /// <summary>
    /// No [ForeignKey] attribute pairs these four navigations with the string TimeTypeId columns
    /// above, so the EF Core model configuration decides which column each one uses.
    /// </summary>
    public virtual TimeTypeDB? ThTimeType { get; set; }
    public virtual TimeTypeDB? TnTimeType { get; set; }
    public virtual TimeTypeDB? TrTimeType { get; set; }
    public virtual TimeTypeDB? TimeType { get; set; }
}
