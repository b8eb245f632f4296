/*
 * Maps one attachment row of a QC inspection plan to the BEAS_QSATTACHMENT table for Entity
 * Framework Core, with audit and permission markers given by its class attributes. A row is found
 * by four values: the plan's item code and KND_ID customer value, which are the same two key
 * columns as the plan header entity, plus a position and a line number. The other columns describe
 * the attachment itself (file path, rich text, category, type letter, validity dates, plan
 * version, release and confirm flags) and carry the created and modified stamps. No navigation
 * property is declared on this class, so code that needs the plan header from a row has to query
 * it by ItemCode and CustomerId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcInspectionPlan;

/// <summary>
/// The PrimaryKey attribute fixes the key order as ItemCode, CustomerId, PositionId, LineId,
/// matching the Position 0 to 3 numbering in the property comments. Two rows may share a plan and
/// position only if their LineId differs, e.g. (A100, C1, 10, 0) and (A100, C1, 10, 1). All four
/// key properties are required, so an object initializer that leaves one out does not compile.
/// NoPermissionResource declares no resource of its own, and its text points at
/// 'qc-inspection-plans', the resource declared on QcInspectionPlanDB. Auditable tags the entity as
/// QcInspectionPlanAttachment under QualityControl.
/// </summary>
[Auditable("QcInspectionPlanAttachment", Category = "QualityControl")]
[NoPermissionResource("Covered by 'qc-inspection-plans'")]
[Table("BEAS_QSATTACHMENT")]
[PrimaryKey(nameof(ItemCode), nameof(CustomerId), nameof(PositionId), nameof(LineId))]
internal class QcInspectionPlanAttachmentDB
{
    #region Primary Key Properties

    /// <summary>
    /// Item Code (Primary Key, Position 0)
    /// </summary>
    [Column("ItemCode")]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    /// <summary>
    /// Customer Id (Primary Key, Position 1)
    /// </summary>
    [Column("KND_ID")]
    [StringLength(20)]
    public required string CustomerId { get; set; }

    /// <summary>
    /// Order Position (Primary Key, Position 2)
    /// </summary>
    [Column("POS_ID")]
    public required int PositionId { get; set; }

    /// <summary>
    /// Line Id (Primary Key, Position 3)
    /// </summary>
    [Column("LINEID")]
    public required int LineId { get; set; }

    #endregion

    #region Standard Properties

    /// <summary>
    /// Sort Id
    /// </summary>
    [Column("SortId")]
    public int? SortId { get; set; }

    /// <summary>
    /// Bitmap Name
    /// </summary>
    [Column("BITMAPNAME")]
    [StringLength(50)]
    public string? BitmapName { get; set; }

    /// <summary>
    /// Color Id
    /// </summary>
    [Column("COLORID")]
    public int? ColorId { get; set; }

    /// <summary>
    /// Attachment Type
    /// </summary>
    [Column("TYP")]
    [StringLength(1)]
    public string? Typ { get; set; }

    /// <summary>
    /// Attachment Category
    /// </summary>
    [Column("Category")]
    [StringLength(20)]
    public string? Category { get; set; }

    /// <summary>
    /// Attachment Description
    /// </summary>
    [Column("DESCRIPTION")]
    [StringLength(200)]
    public string? Description { get; set; }

    /// <summary>
    /// File including paths
    /// </summary>
    [Column("FileName")]
    [StringLength(255)]
    public string? FileName { get; set; }

    /// <summary>
    /// Rich Text
    /// </summary>
    [Column("RICHTEXT")]
    public string? RichText { get; set; }

    /// <summary>
    /// From Date
    /// </summary>
    [Column("FromDate")]
    public DateTime? FromDate { get; set; }

    /// <summary>
    /// To Date
    /// </summary>
    [Column("ToDate")]
    public DateTime? ToDate { get; set; }

    /// <summary>
    /// Rule ID
    /// </summary>
    [Column("RuleId")]
    [StringLength(50)]
    public string? RuleId { get; set; }

    /// <summary>
    /// Card Code (Business Partner)
    /// </summary>
    [Column("CardCode")]
    [StringLength(50)]
    public string? CardCode { get; set; }

    /// <summary>
    /// Qc Plan Version
    /// </summary>
    [Column("QcPlanVersion")]
    [StringLength(20)]
    public string? QcPlanVersion { get; set; }

    /// <summary>
    /// Qc Released
    /// </summary>
    [Column("QcReleased")]
    public int? QcReleased { get; set; }

    /// <summary>
    /// Confirm Type
    /// </summary>
    [Column("ConfirmType")]
    public int? ConfirmType { get; set; }
    /// <summary>
    /// Copy File
    /// </summary>
    [Column("CopyFile")]
    public int? CopyFile { get; set; }

    /// <summary>
    /// Unique Id
    /// </summary>
    [Column("UNIQUEID")]
    public int? UniqueId { get; set; }

    /// <summary>
    /// Original Unique ID
    /// </summary>
    [Column("OriginalUniqueId")]
    public int? OriginalUniqueId { get; set; }

    #endregion

    #region Audit Properties (BeasBaseEntity)

    /// <summary>
    /// Created Timestamp
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>
    /// Created User
    /// </summary>
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    /// <summary>
    /// Modified Timestamp
    /// </summary>
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>
    /// Modified User
    /// </summary>
    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }

    #endregion
}
