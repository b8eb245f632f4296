/*
 * Maps one attachment row of a QC order to the BEAS_QSFTATTACHMENT table for Entity Framework Core
 * and ties it to its order through a required navigation. The first three key parts (charge,
 * document number and KND_ID node) point to the order. The position and line then pick the
 * attachment within that order, so one order can hold many attachment rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcOrder.QcOrderAttachment;

/// <summary>
/// Key order comes from the PrimaryKey attribute and agrees with the Column Order values 0 to 4.
/// Two rows for the same order and position differ only by LineId, e.g. LineId 0 and 1 under
/// position 10. Access to these rows is covered by 'qc-orders'.
/// </summary>
[Auditable("QcOrderAttachment", Category = "QualityControl")]
[NoPermissionResource("Covered by 'qc-orders'")]
[Table("BEAS_QSFTATTACHMENT")]
[PrimaryKey(nameof(ChargeId), nameof(DocumentNumber), nameof(NodeId), nameof(PositionId), nameof(LineId))]
internal class QcOrderAttachmentDB
{
    #region Primary Key Properties

    [Key]
    [Column("CHARGE_ID", Order = 0)]
    [StringLength(80)]
    public required string ChargeId { get; set; }

    [Key]
    [Column("BELNR_ID", Order = 1)]
    public required int DocumentNumber { get; set; }

    /// <summary>
    /// This value is stored in the KND_ID column, the same column name the inspection plan tables
    /// use for CustomerId.
    /// </summary>
    [Key]
    [Column("KND_ID", Order = 2)]
    [StringLength(20)]
    public required string NodeId { get; set; }

    [Key]
    [Column("POS_ID", Order = 3)]
    public required int PositionId { get; set; }

    [Key]
    [Column("LINEID", Order = 4)]
    public required int LineId { get; set; }

    #endregion

    #region Standard Properties

    [Column("DocEntry")]
    public int? DocEntry { get; set; }

    [Column("SortId")]
    public int? SortId { get; set; }

    [Column("COLORID")]
    public int? ColorId { get; set; }

    [Column("Category")]
    [StringLength(20)]
    public string? Category { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(200)]
    public string? Description { get; set; }

    [Column("FileName")]
    [StringLength(255)]
    public string? FileName { get; set; }

    [Column("RICHTEXT")]
    public string? RichText { get; set; }

    [Column("QcPlanVersion")]
    [StringLength(20)]
    public string? QcPlanVersion { get; set; }

    [Column("ConfirmType")]
    public int? ConfirmType { get; set; }

    [Column("UNIQUEID")]
    public int? UniqueId { get; set; }

    [Column("OriginalUniqueId")]
    public int? OriginalUniqueId { get; set; }

    [Column("USERDOCUMENT")]
    [StringLength(1)]
    public string? UserDocument { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }

    #endregion

    #region Attachment Properties

    [Column("BITMAPNAME")]
    [StringLength(50)]
    public string? BitmapName { get; set; }

    [Column("TYP")]
    [StringLength(1)]
    public string? Typ { get; set; }

    [Column("CopyFile")]
    public int? CopyFile { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    #endregion

    #region Navigation Relationships

    /// <summary>
    /// The foreign key reuses the first three key properties in this order, and EF Core pairs them
    /// in turn with the parts of QcOrderDB's key. The navigation is required in the initializer, so
    /// an attachment can only be built with its order object at hand.
    /// </summary>
    [ForeignKey($"{nameof(ChargeId)},{nameof(DocumentNumber)},{nameof(NodeId)}")]
    public virtual required QcOrderDB QcOrder { get; set; }

    #endregion
}
