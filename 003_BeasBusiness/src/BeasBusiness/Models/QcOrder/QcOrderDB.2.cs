/*
 * Maps one quality-control order header row of table BEAS_QSFTHAUPT to an Entity Framework Core
 * entity, identified by the three-part key ChargeId, DocumentNumber and NodeId. Most columns are
 * nullable scalars whose StringLength and Precision attributes fix column sizes. The Lines and
 * Attachments navigations tie the header to its child rows through the QcOrder property on each
 * child type. The class is internal, so outside the assembly an order is seen through QcOrderDto,
 * which mirrors these columns and adds fields this table does not store.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcOrder.QcOrderAttachment;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcOrder;

/// <summary>
/// The resource key "qc-orders" and audit name "QcOrder" are plain string identifiers, so renaming
/// them changes how this class is matched by whatever looks these attributes up.
/// </summary>
[PermissionResource("qc-orders", Category = "Production", Module = "Quality Orders")]
[Table("BEAS_QSFTHAUPT")]
[PrimaryKey(nameof(ChargeId), nameof(DocumentNumber), nameof(NodeId))]
[Auditable("QcOrder", Category = "QualityControl")]
internal class QcOrderDB
{
    /// <summary>
    /// First of three key parts, and PrimaryKey on the class lists them in the same order as the
    /// Column Order values 0, 1 and 2, so reordering the key means changing both. Only the
    /// combination is unique, so two orders may share a ChargeId when DocumentNumber or NodeId
    /// differ.
    /// </summary>
    [Key]
    [Column("CHARGE_ID", Order = 0)]
    [StringLength(80)]
    public required string ChargeId { get; set; }
    
    [Key]
    [Column("BELNR_ID", Order = 1)]
    public required int DocumentNumber { get; set; }
    
    [Key]
    [Column("KND_ID", Order = 2)]
    [StringLength(20)]
    public required string NodeId { get; set; }
    
    [Column("DocEntry")]
    public int? DocEntry { get; set; }
    
    /// <summary>
    /// Only the parent's ChargeId is stored, and the parent's DocumentNumber and NodeId have no
    /// column here, so this value alone does not pick out one parent row under the three-part key.
    /// </summary>
    [Column("ParentChargeId")]
    [StringLength(80)]
    public string? ParentChargeId { get; set; }
    
    [Column("ItemCode")]
    [StringLength(50)]
    public required string ItemCode { get; set; }
    
    /// <summary>
    /// Version maps to column U_beas_ver, not to the column named Version, which VersionInfo
    /// further down holds, so swapping the two reads the wrong column.
    /// </summary>
    [Column("U_beas_ver")]
    [StringLength(20)]
    public string? Version { get; set; }
    
    [Column("ZNR")]
    [StringLength(50)]
    public string? DrawingNumber { get; set; }
    
    /// <summary>
    /// One-character column, as are PrintFlag and ClosedFlag, so a longer string fails StringLength
    /// validation and exceeds the column size.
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
    
    [Column("PRODUZIERT_AM")]
    public DateTime? ProducedDate { get; set; }
    
    [Column("BEZ")]
    [StringLength(255)]
    public string? Description { get; set; }
    
    /// <summary>
    /// Precision(19, 6) allows 19 digits in total with 6 after the point, leaving 13 before it:
    /// 1234567890123.123456 fits, and a seventh decimal place cannot be kept.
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
    /// Same precision as Quantity, so a factor such as 0.1234567 keeps at most six decimal places.
    /// </summary>
    [Column("KORREKTURFAKTOR")]
    [Precision(19, 6)]
    public decimal? CorrectionFactor { get; set; }
    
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
    /// Unlike the other text columns, QcInfo has no StringLength, so EF Core sets no maximum length
    /// and the provider's default for unbounded strings applies.
    /// </summary>
    [Column("QcInfo")]
    public string? QcInfo { get; set; }
    
    [Column("MaterialTransfer")]
    public int? MaterialTransfer { get; set; }
    
    [Column("Version")]
    [StringLength(50)]
    public string? VersionInfo { get; set; }
    
    /// <summary>
    /// The created and modified stamps and users are plain columns, and no attribute in this class
    /// configures a default or generated value for them.
    /// </summary>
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
    
    /// <summary>
    /// UDF1 to UDF15 are fifteen free-text columns, each capped at 100 characters, and QcOrderDto
    /// carries the same fifteen.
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
    /// Lines are matched through QcOrderLineDB.QcOrder and attachments through
    /// QcOrderAttachmentDB.QcOrder. Both collections start as empty HashSets, so a new order can
    /// take children without a null check, and virtual lets EF Core override them if lazy-loading
    /// proxies are enabled.
    /// </summary>
    [InverseProperty(nameof(QcOrderLineDB.QcOrder))]
    public virtual ICollection<QcOrderLineDB> Lines { get; set; } = new HashSet<QcOrderLineDB>();
    
    [InverseProperty(nameof(QcOrderAttachmentDB.QcOrder))]
    public virtual ICollection<QcOrderAttachmentDB> Attachments { get; set; } = new HashSet<QcOrderAttachmentDB>();
}
