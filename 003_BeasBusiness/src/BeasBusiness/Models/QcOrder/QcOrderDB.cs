/*
 * Maps one row of the BEAS_QSFTHAUPT table to an Entity Framework Core entity, with the row
 * identified by the three columns ChargeId, DocumentNumber and NodeId together. Every other column
 * is optional except ItemCode, and the string lengths and decimal precisions set here shape the
 * columns and the validation EF Core applies. Lines and Attachments are navigation collections
 * paired through InverseProperty with the QcOrder property on the line and attachment entities.
 * Both start as empty sets, so children can be added to a new order without a null check.
 */
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcOrder.QcOrderAttachment;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcOrder;

/// <summary>
/// A composite key cannot come from [Key] alone in EF Core, so [PrimaryKey] sets it. Its order
/// ChargeId, DocumentNumber, NodeId matches the Column Order values 0, 1 and 2 on the properties
/// below.
/// </summary>
[BeasBusiness.Models.Permission.PermissionResource("qc-orders", Category = "Quality Control", Module = "Quality Orders")]
[Table("BEAS_QSFTHAUPT")]
[PrimaryKey(nameof(ChargeId), nameof(DocumentNumber), nameof(NodeId))]
[BeasBusiness.Models.Audit.Auditable("QcOrder", Category = "QualityControl")]
class QcOrderDB
{
    // --- COMPOSITE PRIMARY KEY ---
    [Key]
    [Column("CHARGE_ID", Order = 0)]
    [StringLength(80)]
    public required string ChargeId { get; set; }

    /// <summary>
    /// The required modifier forces callers to set this int in the initializer, so a key part of 0
    /// cannot slip in just because it was left out.
    /// </summary>
    [Key]
    [Column("BELNR_ID", Order = 1)]
    public required int DocumentNumber { get; set; }

    /// <summary>
    /// NodeId is the third key part and is capped at 20 characters. Two orders with the same
    /// ChargeId and DocumentNumber are distinct rows when their NodeId differs.
    /// </summary>
    [Key]
    [Column("KND_ID", Order = 2)]
    [StringLength(20)]
    public required string NodeId { get; set; }

    // --- CORE DATA ---
    [Column("DocEntry")]
    public int? DocEntry { get; set; }

    /// <summary>
    /// This column has the same 80-character limit as ChargeId, so it can hold any charge id of
    /// another order.
    /// </summary>
    [Column("ParentChargeId")]
    [StringLength(80)]
    public string? ParentChargeId { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    /// <summary>
    /// Version maps to the column U_beas_ver, not to the column named "Version". That column
    /// belongs to VersionInfo further down.
    /// </summary>
    [Column("U_beas_ver")]
    [StringLength(20)]
    public string? Version { get; set; }

    [Column("ZNR")]
    [StringLength(50)]
    public string? DrawingNumber { get; set; }

    /// <summary>
    /// Type holds at most one character. TypeValue is a separate 50-character column.
    /// </summary>
    [Column("TYP")]
    [StringLength(1)]
    public string? Type { get; set; }

    [Column("PRUEFAUFTRAG")]
    [StringLength(50)]
    public string? InspectionOrder { get; set; }

    [Column("QcItemNr")]
    public int? QcItemNumber { get; set; }
    
    [Column("RuleId")]
    [StringLength(50)]
    public string? RuleId { get; set; }

    // --- CONTEXT & LOGISTICS ---
    [Column("BatchNum")]
    [StringLength(40)]
    public string? BatchNumber { get; set; }

    [Column("WhsCode_ORG")]
    [StringLength(20)]
    public string? OriginalWarehouse { get; set; }

    [Column("CardCode")]
    [StringLength(20)]
    public string? CardCode { get; set; }

    [Column("Project")]
    [StringLength(20)]
    public string? Project { get; set; }

    [Column("PRJUID")]
    public int? ProjectUid { get; set; }

    [Column("BaseType")]
    [StringLength(20)]
    public string? BaseType { get; set; }

    [Column("BASEDOCENTRY")]
    public int? BaseDocEntry { get; set; }

    [Column("BASEORDER")]
    [StringLength(40)]
    public string? BaseOrder { get; set; }

    [Column("BASELINENUM")]
    public int? BaseLineNumber { get; set; }

    [Column("BASELINENUM2")]
    public int? BaseLineNumber2 { get; set; }

    [Column("BASEBASETYPE")]
    [StringLength(20)]
    public string? BaseBaseType { get; set; }

    [Column("FERT_BELNR_ID")]
    public int? ProductionDocEntry { get; set; }

    [Column("FERT_BELPOS_ID")]
    public int? ProductionPositionId { get; set; }

    [Column("FERT_POS_ID")]
    public int? ProductionPosId { get; set; }

    [Column("FERT_MESSUNG")]
    public int? ProductionMeasurement { get; set; }

    // --- PRODUCTION & VOLUME ---
    [Column("PRODUZIERT_AM")]
    public DateTime? ProducedDate { get; set; }

    [Column("BEZ")]
    [StringLength(255)]
    public string? Description { get; set; }

    /// <summary>
    /// Precision(19, 6) keeps six decimal places and up to 13 digits before the point. A value such
    /// as 1.2345678 cannot be stored exactly.
    /// </summary>
    [Column("MENGE")]
    [Precision(19, 6)]
    public decimal? Quantity { get; set; }

    [Column("ME_ID")]
    [StringLength(20)]
    public string? UnitOfMeasure { get; set; }

    [Column("INFO")]
    [StringLength(255)]
    public string? Info { get; set; }

    [Column("BILD1")]
    [StringLength(100)]
    public string? Image1 { get; set; }

    [Column("BILD2")]
    [StringLength(100)]
    public string? Image2 { get; set; }

    [Column("BILD3")]
    [StringLength(100)]
    public string? Image3 { get; set; }

    /// <summary>
    /// CorrectionFactor uses the same precision as Quantity, so it is also limited to six decimal
    /// places.
    /// </summary>
    [Column("KORREKTURFAKTOR")]
    [Precision(19, 6)]
    public decimal? CorrectionFactor { get; set; }

    // --- STATUS & RELEASE ---
    [Column("Status")]
    public int? Status { get; set; }

    [Column("STATUS_INFO")]
    [StringLength(50)]
    public string? StatusInfo { get; set; }

    [Column("Release")]
    public int? Release { get; set; }

    [Column("ReleasePersId")]
    [StringLength(20)]
    public string? ReleasePersonId { get; set; }

    [Column("ReleasePersName")]
    [StringLength(50)]
    public string? ReleasePersonName { get; set; }

    [Column("ReleaseStationId")]
    [StringLength(20)]
    public string? ReleaseStationId { get; set; }

    [Column("ReleaseDate")]
    public DateTime? ReleaseDate { get; set; }

    [Column("DRUCKKZ")]
    [StringLength(1)]
    public string? PrintFlag { get; set; }

    [Column("INTERNAL_K")]
    public int? InternalKey { get; set; }

    // --- EXECUTION DETAILS ---
    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersonId { get; set; }

    [Column("BEWERTUNG")]
    [StringLength(20)]
    public string? Valuation { get; set; }

    [Column("BEWERTUNGINFO")]
    [StringLength(100)]
    public string? ValuationInfo { get; set; }

    [Column("SPERRGRUNDID")]
    [StringLength(20)]
    public string? BlockReasonId { get; set; }

    [Column("SPERRGRUND")]
    [StringLength(200)]
    public string? BlockReason { get; set; }

    [Column("TYPVALUE")]
    [StringLength(50)]
    public string? TypeValue { get; set; }

    /// <summary>
    /// ClosedFlag, CloseOrderPersonName and CloseOrderDate are independent columns. Nothing in this
    /// class keeps them consistent with each other.
    /// </summary>
    [Column("ABGKZ")]
    [StringLength(1)]
    public string? ClosedFlag { get; set; }

    [Column("CloseOrderPersName")]
    [StringLength(50)]
    public string? CloseOrderPersonName { get; set; }

    [Column("CloseOrderDate")]
    public DateTime? CloseOrderDate { get; set; }

    [Column("STATION")]
    [StringLength(40)]
    public string? Station { get; set; }

    /// <summary>
    /// QcInfo has no StringLength, unlike Info with its limit of 255. Its column size is therefore
    /// left to the database mapping.
    /// </summary>
    [Column("QcInfo")]
    public string? QcInfo { get; set; }

    [Column("MaterialTransfer")]
    public int? MaterialTransfer { get; set; }

    /// <summary>
    /// VersionInfo maps to the column literally named "Version". Keep it apart from the Version
    /// property when writing queries or mappings.
    /// </summary>
    [Column("Version")]
    [StringLength(50)]
    public string? VersionInfo { get; set; }

    // --- AUDIT FIELDS ---
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>
    /// The creation and change fields are plain nullable properties, and nothing in this class
    /// fills them in.
    /// </summary>
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
    
    /// <summary>
    /// UDF1 to UDF15 are free text columns, each capped at 100 characters.
    /// </summary>
    [Column("UDF1")]
    [StringLength(100)]
    public string? UDF1 { get; set; }

    [Column("UDF2")]
    [StringLength(100)]
    public string? UDF2 { get; set; }

    [Column("UDF3")]
    [StringLength(100)]
    public string? UDF3 { get; set; }

    [Column("UDF4")]
    [StringLength(100)]
    public string? UDF4 { get; set; }

    [Column("UDF5")]
    [StringLength(100)]
    public string? UDF5 { get; set; }

    [Column("UDF6")]
    [StringLength(100)]
    public string? UDF6 { get; set; }

    [Column("UDF7")]
    [StringLength(100)]
    public string? UDF7 { get; set; }

    [Column("UDF8")]
    [StringLength(100)]
    public string? UDF8 { get; set; }

    [Column("UDF9")]
    [StringLength(100)]
    public string? UDF9 { get; set; }

    [Column("UDF10")]
    [StringLength(100)]
    public string? UDF10 { get; set; }

    [Column("UDF11")]
    [StringLength(100)]
    public string? UDF11 { get; set; }

    [Column("UDF12")]
    [StringLength(100)]
    public string? UDF12 { get; set; }

    [Column("UDF13")]
    [StringLength(100)]
    public string? UDF13 { get; set; }

    [Column("UDF14")]
    [StringLength(100)]
    public string? UDF14 { get; set; }

    [Column("UDF15")]
    [StringLength(100)]
    public string? UDF15 { get; set; }

    [Column("BEASVERSION")]
    [StringLength(30)]
    public string? BeasVersion { get; set; }

    [Column("BPLId")]
    public int? BranchId { get; set; }

    [Column("BPLName")]
    [StringLength(100)]
    public string? BranchName { get; set; }

    /// <summary>
    /// Filled from the QcOrderLineDB rows whose QcOrder navigation points back at this order. The
    /// collection starts as an empty HashSet.
    /// </summary>
    [InverseProperty(nameof(QcOrderLineDB.QcOrder))]
    public virtual ICollection<QcOrderLineDB> Lines { get; set; } = new HashSet<QcOrderLineDB>();

    /// <summary>
    /// Works the same way as Lines, but for the attachments whose QcOrder navigation points to this
    /// order.
    /// </summary>
    [InverseProperty(nameof(QcOrderAttachmentDB.QcOrder))]
    public virtual ICollection<QcOrderAttachmentDB> Attachments { get; set; } = new HashSet<QcOrderAttachmentDB>();
}
