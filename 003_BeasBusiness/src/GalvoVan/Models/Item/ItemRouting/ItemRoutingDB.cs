/*
 * An Entity Framework Core entity that maps one row of the BEAS_APL table to a typed object. The
 * table holds one routing position per item and operation. Each row is identified by an item code
 * plus a position number, and EF Core can follow the item code to load the owning ItemDB through
 * the Item navigation. Nearly every column is nullable, so a row can be stored with only its key
 * filled. Rows are normally read through an EF Core context rather than built by hand.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Item.ItemRouting;

/// <summary>
/// The composite key is declared here, and again by the two [Key] properties; the order given here
/// makes ItemCode the first key part and PositionId the second. Two rows may share an item code
/// only if their position ids differ.
/// </summary>
[Table("BEAS_APL")]
[PrimaryKey(nameof(ItemCode), nameof(PositionId))]
[Auditable("ItemRouting", Category = "Inventory")]
[NoPermissionResource("Covered by 'routing-headers'", CoveredBy = "routing-headers")]
internal class ItemRoutingDB {
    /// <summary>
    /// First key part. The required modifier forces callers to set it when they create the object,
    /// but an empty string still compiles. StringLength(50) caps the column size EF Core generates
    /// and what data-annotation validation accepts.
    /// </summary>
    [Key]
    [Column("ItemCode", Order = 0)]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    /// <summary>
    /// Uses ItemCode as the foreign key to ItemDB. It is nullable because it stays null unless the
    /// query includes it or lazy loading fills it. Being virtual lets EF Core lazy-loading proxies
    /// override it when those are turned on.
    /// </summary>
    [ForeignKey(nameof(ItemCode))]
    public virtual ItemDB? Item { get; set; }

    /// <summary>
    /// Second key part. As a plain int it defaults to 0 if left unset, and the required modifier
    /// exists to prevent that.
    /// </summary>
    [Key]
    [Column("POS_ID", Order = 1)]
    public required int PositionId { get; set; }

    /// <summary>
    /// StringLength sets both the generated column width and the validation limit. For example, a
    /// 21-character value is longer than the 20 allowed here.
    /// </summary>
    [Column("POS_TEXT")]
    [StringLength(20)]
    public string? PositionText { get; set; }

    [Column("AG_ID")]
    [StringLength(20)]
    public string? OperationCode { get; set; }

    [Column("BEZ")]
    public string? OperationDescription { get; set; }

    [Column("AGTYP")]
    [StringLength(20)]
    public string? OperationType { get; set; }

    [Column("APLATZ_ID")]
    [StringLength(20)]
    public string? ResourceCode { get; set; }

    /// <summary>
    /// Precision(19, 6) stores up to 13 digits before the decimal point and 6 after it. For
    /// example, 1234567.123456 fits, while 0.1234567 is rounded to 6 places when saved. The other
    /// time and quantity columns marked Precision(19, 6) behave the same way.
    /// </summary>
    [Column("TRAPLATZ")]
    [Precision(19, 6)]
    public decimal? SetupTime { get; set; }

    [Column("TEAPLATZ")]
    [Precision(19, 6)]
    public decimal? ProcessTime { get; set; }

    [Column("GUELTIG_VON")]
    public DateTime? DateFrom { get; set; }

    [Column("GUELTIG_BIS")]
    public DateTime? DateTo { get; set; }

    [Column("VersionFrom")]
    [StringLength(20)]
    public string? IVersionFrom { get; set; }

    [Column("VersionTo")]
    [StringLength(20)]
    public string? IVersionTo { get; set; }

    [Column("VersionArea")]
    [StringLength(255)]
    public string? IVersionRange { get; set; }

    [Column("AUSSCHUSSFAKTOR")]
    [Precision(19, 6)]
    public decimal? ScrapPercent { get; set; }

    [Column("MENGENAUSSCHUSS")]
    [Precision(19, 6)]
    public decimal? ScrapFixedQty { get; set; }

    /// <summary>
    /// Stored as a whole number. Fractional values cannot be persisted through this property.
    /// </summary>
    [Column("MENGE_ZEITJE")]
    public int? FactorPerProductionUoM { get; set; }

    [Column("RM_ME_ID")]
    [StringLength(20)]
    public string? ConfirmInUnits { get; set; }

    /// <summary>
    /// Nullable int of the same type as PositionId. Null leaves the row with no value in
    /// MASTER_POS_ID.
    /// </summary>
    [Column("MASTER_POS_ID")]
    public int? SlaveOpBelongsToMaster { get; set; }

    [Column("Flags")]
    [StringLength(100)]
    public string? Flags { get; set; }

    [Column("SHORTVARIANTDEF")]
    [StringLength(26)]
    public string? ShortVariantDef { get; set; }

    [Column("BILD1")]
    [StringLength(255)]
    public string? Attachment1 { get; set; }

    [Column("BILD2")]
    [StringLength(255)]
    public string? Attachment2 { get; set; }

    [Column("BILD3")]
    [StringLength(255)]
    public string? Attachment3 { get; set; }

    [Column("BITMAPNAME")]
    [StringLength(50)]
    public string? BitmapName { get; set; }

    [Column("COLORID")]
    public int? ColorId { get; set; }

    [Column("nonSynch")]
    public int? NonSynchronized { get; set; }

    [Column("KSTST_ID")]
    [StringLength(20)]
    public string? CostCenterId { get; set; }

    [Column("ZEITAUFNKZ")]
    [StringLength(20)]
    public string? TimeRecordingFlag { get; set; }

    [Column("ZEITAUFNDAT")]
    public DateTime? TimeRecordingDate { get; set; }

    [Column("TR2APLATZ")]
    [Precision(19, 6)]
    public decimal? SetupTime2 { get; set; }

    [Column("THAPLATZ")]
    [Precision(19, 6)]
    public decimal? AuxiliaryTime { get; set; }

    [Column("TNAPLATZ")]
    [Precision(19, 6)]
    public decimal? PostProcessTime { get; set; }

    [Column("NUTZEN")]
    [Precision(19, 6)]
    public decimal? Yield { get; set; }

    [Column("ANZAHL")]
    [Precision(19, 6)]
    public decimal? Quantity { get; set; }

    [Column("UEBLGRZ")]
    [Precision(19, 6)]
    public decimal? OverlapLimit { get; set; }

    [Column("ANZLS")]
    [Precision(19, 6)]
    public decimal? LotSize { get; set; }

    [Column("TL")]
    [Precision(19, 6)]
    public decimal? PartialLotSize { get; set; }

    [Column("LOHNGRUPPE")]
    [StringLength(2)]
    public string? WageGroup { get; set; }

    [Column("BEARBEITUNGS_ART")]
    [StringLength(20)]
    public string? ProcessingType { get; set; }

    [Column("BA_ID")]
    [StringLength(20)]
    public string? ProcessingTypeId { get; set; }

    [Column("MEHRMASCH_BED")]
    public int? MultiMachineOperator { get; set; }

    [Column("MEHRMASCHINENBELEGUNG")]
    [StringLength(1)]
    public string? MultiMachineAllocation { get; set; }

    [Column("MEHRMASCHINENBELEGUNG_ANZ")]
    [Precision(19, 6)]
    public decimal? MultiMachineAllocationQty { get; set; }

    [Column("ZTART")]
    [StringLength(4)]
    public string? TimeType { get; set; }

    [Column("MENGE_JE")]
    [Precision(19, 6)]
    public decimal? QuantityPerTime { get; set; }

    [Column("BDE")]
    [StringLength(1)]
    public string? BdeFlag { get; set; }

    [Column("AKTIVFORMEL")]
    [StringLength(100)]
    public string? ActiveFormula { get; set; }

    [Column("FORMEL")]
    [StringLength(50)]
    public string? Formula { get; set; }

    [Column("CAFTINFO")]
    [StringLength(2048)]
    public string? CaftInfo { get; set; }

    [Column("QS_ID")]
    [StringLength(50)]
    public string? QualityControlId { get; set; }

    [Column("CardCode")]
    [StringLength(30)]
    public string? VendorCode { get; set; }

    /// <summary>
    /// The only column with a wider scale: 15 integer digits and 12 fractional digits. For example,
    /// 0.000000000001 survives the round trip here, but a Precision(19, 6) column would round it to
    /// zero.
    /// </summary>
    [Column("RM_FAKTOR")]
    [Precision(27, 12)]
    public decimal? ConfirmFactor { get; set; }

    [Column("FAG_ITEMCODE")]
    [StringLength(50)]
    public string? SubcontractItemCode { get; set; }

    [Column("FAG")]
    [StringLength(1)]
    public string? SubcontractFlag { get; set; }

    [Column("FAG_PRICE")]
    [Precision(19, 6)]
    public decimal? SubcontractPrice { get; set; }

    [Column("FAG_PRICEJE")]
    [Precision(19, 6)]
    public decimal? SubcontractPricePer { get; set; }

    [Column("FAG_MINPRICE")]
    [Precision(19, 6)]
    public decimal? SubcontractMinPrice { get; set; }

    [Column("FAG_TRANSPORTPRICE")]
    [Precision(19, 6)]
    public decimal? SubcontractTransportPrice { get; set; }

    /// <summary>
    /// Held as an integer code rather than text, unlike most flag-style columns in this table,
    /// which are short strings.
    /// </summary>
    [Column("FAG_TRANSPORTPRICEA")]
    public int? SubcontractTransportPriceType { get; set; }

    [Column("FAG_CURRENCY")]
    [StringLength(6)]
    public string? SubcontractCurrency { get; set; }

    [Column("TIMETYPE_ID")]
    [StringLength(20)]
    public string? TimeTypeId { get; set; }

    [Column("MILESTONE")]
    [StringLength(20)]
    public string? Milestone { get; set; }

    [Column("TRTIMETYPE_ID")]
    [StringLength(20)]
    public string? SetupTimeTypeId { get; set; }

    [Column("THTIMETYPE_ID")]
    [StringLength(20)]
    public string? AuxiliaryTimeTypeId { get; set; }

    [Column("TNTIMETYPE_ID")]
    [StringLength(20)]
    public string? PostProcessTimeTypeId { get; set; }

    [Column("PTIMETYPE_ID")]
    [StringLength(20)]
    public string? PersonnelTimeTypeId { get; set; }

    /// <summary>
    /// No StringLength attribute, so the column width is left to the database type mapping. The
    /// same applies to Instructions and OperationDescription.
    /// </summary>
    [Column("SCRIPTS")]
    public string? Scripts { get; set; }

    [Column("U_beas_ver")]
    [StringLength(20)]
    public string? BeasVersion { get; set; }

    [Column("SortId")]
    public int? SortId { get; set; }

    [Column("ANWEISUNGEN")]
    public string? Instructions { get; set; }

    [Column("PO_WHS")]
    [StringLength(20)]
    public string? PurchaseOrderWarehouse { get; set; }

    /// <summary>
    /// The fifteen UDF columns all share the same 100-character limit and have no typed meaning in
    /// this class.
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

    /// <summary>
    /// Creation and modification stamps are plain nullable columns. Nothing in this class fills
    /// them, so their values come from whoever saves the row.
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
}
