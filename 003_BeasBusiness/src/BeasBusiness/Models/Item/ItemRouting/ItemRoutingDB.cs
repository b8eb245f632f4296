/*
 * Maps one row of the BEAS_APL table to an Entity Framework Core entity: one routing position of
 * an item, identified by item code plus position number. Each property is bound to its column by a
 * Column attribute, so renaming a C# property leaves storage untouched, while changing a Column
 * string changes which column is read and written. The StringLength and Precision values give EF
 * the column sizes it uses for validation and schema generation. Apart from the two key columns,
 * every column is nullable, so code reading these rows must handle missing values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.ItemRouting;

/// <summary>
/// PrimaryKey makes the key composite, ItemCode first and PositionId second, so one item can hold
/// many positions but each PositionId only once per item; for example ("A100", 10) and ("A100", 20)
/// can coexist, while a second ("A100", 10) is rejected. Auditable files the entity under
/// "ItemRouting" in the "Inventory" category, and NoPermissionResource records through CoveredBy
/// that permission for these rows is covered by 'routing-headers' rather than declared separately.
/// </summary>
[Table("BEAS_APL")]
[PrimaryKey(nameof(ItemCode), nameof(PositionId))]
[Auditable("ItemRouting", Category = "Inventory")]
[NoPermissionResource("Covered by 'routing-headers'", CoveredBy = "routing-headers")]
internal class ItemRoutingDB
{
    /// <summary>
    /// Column Order 0 places ItemCode first in the key. StringLength(50) caps it at 50 characters,
    /// and required forces every object initializer to set it, though an empty string still
    /// satisfies the compiler.
    /// </summary>
    [Key]
    [Column("ItemCode", Order = 0)]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    /// <summary>
    /// The Item navigation reuses ItemCode as its foreign key, so there is no separate item
    /// reference column. It stays null unless the query loads it, for example with Include, or
    /// lazy-loading proxies are enabled, which the virtual modifier permits.
    /// </summary>
    [ForeignKey(nameof(ItemCode))]
    public virtual ItemDB? Item { get; set; }

    /// <summary>
    /// The second key column is a plain int with no range rule, so 0 or negative position numbers
    /// are accepted at this layer.
    /// </summary>
    [Key]
    [Column("POS_ID", Order = 1)]
    public required int PositionId { get; set; }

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
    /// Precision(19, 6) stores up to 13 digits before and 6 after the decimal point, so a setup
    /// time of 1.5 is held as 1.500000. The same scale applies to every decimal column below.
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
    /// This column is an integer here, while ItemRoutingDomain declares FactorPerProductionUoM as
    /// decimal?. For QuantityPerTime the types are reversed, decimal here and int? there. Copying
    /// int to decimal is implicit, but decimal to int needs an explicit cast that drops any
    /// fraction.
    /// </summary>
    [Column("MENGE_ZEITJE")]
    public int? FactorPerProductionUoM { get; set; }

    [Column("RM_ME_ID")]
    [StringLength(20)]
    public string? ConfirmInUnits { get; set; }

    [Column("MASTER_POS_ID")]
    public int? SlaveOpBelongsToMaster { get; set; }

    [Column("Flags")]
    [StringLength(100)]
    public string? Flags { get; set; }

    [Column("SHORTVARIANTDEF")]
    [StringLength(26)]
    public string? ShortVariantDef { get; set; }

    /// <summary>
    /// The three attachment columns have no counterpart in ItemRoutingDomain, so that type does not
    /// carry them.
    /// </summary>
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

    [Column("RM_FAKTOR")]
    [Precision(19, 6)]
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
    /// UDF1 through UDF15 are fifteen free-text columns of at most 100 characters each, all mapped
    /// the same way.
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
    /// The creation and modification stamp and user columns have no counterpart in
    /// ItemRoutingDomain, and nothing in this class fills them.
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
