/*
 * Maps attachment rows of a QC order to an EF Core entity and defines the DTO that is handed out
 * for them. The entity's five-part key starts with the three columns that identify the parent QC
 * order, then adds a position and a line, so each attachment hangs off one position of one order.
 * The DTO carries the key plus a subset of the columns: DocEntry, SortId, ColorId, RichText,
 * ConfirmType, UniqueId, OriginalUniqueId and BitmapName have no counterpart there, and Typ
 * appears as Type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcOrder.QcOrderAttachment;

/// <summary>
/// The key sequence comes from [PrimaryKey]; the [Key] markers and Column Order values list the
/// same five columns in the same order.
/// </summary>
[Table("BEAS_QSFTATTACHMENT")]
[PrimaryKey(nameof(ChargeId), nameof(DocumentNumber), nameof(NodeId), nameof(PositionId), nameof(LineId))]
[NoPermissionResource("Covered by 'qc-orders'")]
[Auditable("QcOrderAttachment", Category = "QualityControl")]
internal class QcOrderAttachmentDB
{
    /// <summary>
    /// ChargeId, DocumentNumber and NodeId together point at the parent QC order, and they also
    /// reach it through the required QcOrder navigation below.
    /// </summary>
    [Key, Column("CHARGE_ID", Order = 0)]
    [StringLength(80)]
    public required string ChargeId { get; set; }
    [Key, Column("BELNR_ID", Order = 1)]
    public required int DocumentNumber { get; set; }
    [Key, Column("KND_ID", Order = 2)]
    [StringLength(20)]
    public required string NodeId { get; set; }
    /// <summary>
    /// EF Core pairs these three properties with QcOrderDB's key by position, so their order in
    /// this string has to follow the order of that key.
    /// </summary>
    [ForeignKey(nameof(ChargeId) + "," + nameof(DocumentNumber) + "," + nameof(NodeId))]
    public virtual required QcOrderDB QcOrder { get; set; }
    [Key, Column("POS_ID", Order = 3)]
    public required int PositionId { get; set; }
    /// <summary>
    /// LineId numbers attachments within one position; it is the last key part, so two attachments
    /// on the same position differ only here.
    /// </summary>
    [Key, Column("LINEID", Order = 4)]
    public required int LineId { get; set; }
    [Column("DocEntry")]
    public int? DocEntry { get; set; }
    [Column("SortId")]
    public int? SortId { get; set; }
    [Column("COLORID")]
    public int? ColorId { get; set; }
    [Column("RICHTEXT")]
    public string? RichText { get; set; }
    [Column("ConfirmType")]
    public int? ConfirmType { get; set; }
    [Column("UNIQUEID")]
    public int? UniqueId { get; set; }
    [Column("OriginalUniqueId")]
    public int? OriginalUniqueId { get; set; }
    [Column("Category")]
    [StringLength(20)]
    public string? Category { get; set; }
    [Column("DESCRIPTION")]
    [StringLength(200)]
    public string? Description { get; set; }
    [Column("FileName")]
    [StringLength(255)]
    public string? FileName { get; set; }
    [Column("QcPlanVersion")]
    [StringLength(20)]
    public string? QcPlanVersion { get; set; }
    [Column("USERDOCUMENT")]
    [StringLength(1)]
    public string? UserDocument { get; set; }
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }
    [Column("ANDUSER")]
    [StringLength(50)]
    public string? ModifiedUser { get; set; }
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
    [StringLength(50)]
    public string? CreatedUser { get; set; }
}

/// <summary>
/// Public DTO in which the string key parts default to empty rather than null.
/// </summary>
public class QcOrderAttachmentDto
{
    public string ChargeId { get; set; } = string.Empty;
    public int DocumentNumber { get; set; }
    public string NodeId { get; set; } = string.Empty;
    public int PositionId { get; set; }
    public int LineId { get; set; }
    public string? Type { get; set; }
    public int? CopyFile { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public string? Category { get; set; }
    public string? Description { get; set; }
    public string? FileName { get; set; }
    public string? QcPlanVersion { get; set; }
    public string? UserDocument { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
