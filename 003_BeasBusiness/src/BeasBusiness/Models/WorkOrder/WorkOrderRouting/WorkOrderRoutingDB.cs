/*
 * Describes one BEAS_FTAPL row to Entity Framework Core, with each column as a typed property
 * carrying length and precision limits. It also carries navigations to a work order position, a
 * resource and four time type records. No logic runs here: EF Core reads the attributes to build
 * its model, turns rows into instances and writes changed properties back. Most columns map to
 * nullable properties, so absent data shows up as null rather than a default. The three key
 * integers and Closed are the exceptions and must never be NULL in stored rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.TimeType;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WorkOrder.WorkOrderRouting;

/// <summary>
/// Maps the SAP Business One BEAS_FTAPL table.
/// Composite primary key: DocEntry (BELNR_ID) + LineNumber (BELPOS_ID) + PosId (POS_ID).
/// </summary>
[Table("BEAS_FTAPL")]
[PrimaryKey(nameof(DocEntry), nameof(LineNumber), nameof(PosId))]
[Auditable("WorkOrderRouting", Category = "Production")]
[NoPermissionResource("Covered by 'work-orders'")]
internal class WorkOrderRoutingDB
{
    // === Primary Keys ===
    [Key]
    [Column("BELNR_ID")]
    public int DocEntry { get; set; }

    /// <summary>
    /// Second key part. EF Core's Find takes key values in the class-level PrimaryKey order, so
    /// Find(10, 2, 30) means DocEntry 10, LineNumber 2, PosId 30. Swapping LineNumber and PosId
    /// looks up a different row or none.
    /// </summary>
    [Key]
    [Column("BELPOS_ID")]
    public int LineNumber { get; set; }

    /// <summary>
    /// Third key part. Rows may share DocEntry and LineNumber and differ only here, so a query
    /// filtering on just the first two values returns a set, not a single row.
    /// </summary>
    [Key]
    [Column("POS_ID")]
    public int PosId { get; set; }

    // === Core ===
    [Column("SortId")]
    public int? SortId { get; set; }

    /// <summary>
    /// No StringLength here, so neither validation nor the EF model caps this text; only the
    /// database column's own type limits it.
    /// </summary>
    [Column("BEZ")]
    public string? Description { get; set; }

    /// <summary>
    /// StringLength(2048) feeds DataAnnotations validation and the maximum length EF Core records
    /// in its model. A 2049-character value fails validation.
    /// </summary>
    [Column("CAFTINFO")]
    [StringLength(2048)]
    public string? CaftInfo { get; set; }

    /// <summary>
    /// Non-nullable bool, so a NULL stored in ABGKZ cannot be materialized into this property and
    /// EF Core throws when reading that row. The one-character flag columns below are nullable
    /// strings instead.
    /// </summary>
    [Column("ABGKZ")]
    public bool Closed { get; set; }

    /// <summary>
    /// A single-character string, not a bool, so callers compare text values. Null is a separate
    /// state from any character.
    /// </summary>
    [Column("AKTIV")]
    [StringLength(1)]
    public string? Active { get; set; }

    [Column("BDE")]
    [StringLength(1)]
    public string? Bde { get; set; }

    [Column("ANFZEIT")]
    public DateTime? StartDate { get; set; }

    /// <summary>
    /// Holds the resource's text id beside the Resource navigation at the end of the class. The
    /// 20-character limit bounds what passes validation.
    /// </summary>
    [Column("APLATZ_ID")]
    [StringLength(20)]
    public string? ResourceId { get; set; }

    // === Times (durations, decimal) ===
    [Column("THAPLATZ")]
    [Precision(19, 6)]
    public decimal? HandlingTime { get; set; }

    /// <summary>
    /// Precision(19, 6), shared by most decimals here, leaves 13 digits before the point and 6
    /// after. So 1.2345678 cannot be kept exactly, and 10,000,000,000,000 does not fit.
    /// </summary>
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

    // === Parallelism ===
    [Column("ANZAHL")]
    [Precision(19, 6)]
    public decimal? OperationCount { get; set; }

    // === Quantity per time ===
    [Column("MENGE_JE")]
    [Precision(19, 6)]
    public decimal? QuantityPer { get; set; }

    /// <summary>
    /// An integer while QuantityPer is decimal(19, 6). Both are nullable, so any calculation that
    /// combines them has to handle null first.
    /// </summary>
    [Column("MENGE_ZEITJE")]
    public int? TimePerQuantity { get; set; }

    // === Totals ===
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

    // === Time Type Refs ===
    [Column("THTIMETYPE_ID")]
    public string? ThTimeTypeId { get; set; }

    [Column("TNTIMETYPE_ID")]
    public string? TnTimeTypeId { get; set; }

    [Column("TRTIMETYPE_ID")]
    public string? TrTimeTypeId { get; set; }

    [Column("TIMETYPE_ID")]
    public string? TimeTypeId { get; set; }

    /// <summary>
    /// Among the time type ids, only this one has a length limit. It also has no matching
    /// navigation below, so it is only ever read as plain text.
    /// </summary>
    [Column("PTIMETYPE_ID")]
    [StringLength(20)]
    public string? PTimeTypeId { get; set; }

    // === Operation ===
    [Column("AG_ID")]
    [StringLength(20)]
    public string? OperationCode { get; set; }

    [Column("BOM_LINK")]
    public string? BomLink { get; set; }

    [Column("UEBLGRZ")]
    [Precision(19, 6)]
    public decimal? OverlapLimit { get; set; }

    // === Yield / Scrap / Lot ===
    [Column("MENGENAUSSCHUSS")]
    [Precision(19, 6)]
    public decimal? ScrapFixedQty { get; set; }

    [Column("AUSSCHUSSFAKTOR")]
    [Precision(19, 6)]
    public decimal? ScrapPercent { get; set; }

    [Column("ANZLS")]
    [Precision(19, 6)]
    public decimal? LotSize { get; set; }

    [Column("TL")]
    [Precision(19, 6)]
    public decimal? PartialLotSize { get; set; }

    [Column("QS_ID")]
    [StringLength(50)]
    public string? QualityControlId { get; set; }

    // === Confirm ===
    [Column("RM_FAKTOR")]
    [Precision(27, 12)]
    public decimal? ConfirmFactor { get; set; }

    /// <summary>
    /// Pairs with ConfirmFactor above, whose Precision(27, 12) keeps twelve decimal places. A
    /// factor of 1/3 is stored as 0.333333333333 rather than the 0.333333 a 19,6 column would hold.
    /// </summary>
    [Column("RM_ME_ID")]
    [StringLength(20)]
    public string? ConfirmInUnits { get; set; }

    // === Multi-resource allocation ===
    [Column("MEHRMASCHINENBELEGUNG")]
    [StringLength(1)]
    public string? MultiMachineAllocation { get; set; }

    /// <summary>
    /// Decimal count alongside the one-character MultiMachineAllocation string above. The two are
    /// independent columns, and nothing here keeps them consistent.
    /// </summary>
    [Column("MEHRMASCHINENBELEGUNG_ANZ")]
    [Precision(19, 6)]
    public decimal? MultiMachineAllocationQty { get; set; }

    [Column("TR2APLATZ")]
    [Precision(19, 6)]
    public decimal? SetupTime2 { get; set; }

    [Column("POS_ID_ORIGINAL")]
    public int? OriginalPositionId { get; set; }

    [Column("ZEITAUFNKZ")]
    [StringLength(20)]
    public string? TimeRecordingFlag { get; set; }

    [Column("ZEITAUFNDAT")]
    public DateTime? TimeRecordingDate { get; set; }

    [Column("BA_ID")]
    [StringLength(20)]
    public string? ModuleId { get; set; }

    [Column("LOHNGRUPPE")]
    [StringLength(2)]
    public string? WageGroup { get; set; }

    [Column("BEARBEITUNGS_ART")]
    [StringLength(20)]
    public string? ProcessingType { get; set; }

    /// <summary>
    /// A short, so values outside -32768 to 32767 cannot even be assigned from C#.
    /// </summary>
    [Column("MEHRMASCH_BED")]
    public short? MultiMachineRequirement { get; set; }

    [Column("ZTART")]
    [StringLength(4)]
    public string? TimeTypeCode { get; set; }

    [Column("FAG")]
    [StringLength(1)]
    public string? SubcontractFlag { get; set; }

    [Column("SCHEINBAUGRUPPE")]
    [StringLength(50)]
    public string? PhantomAssemblyGroup { get; set; }

    [Column("SCHEINBAUGRUPPE_POS")]
    public int? PhantomAssemblyGroupPosition { get; set; }

    [Column("SCHEINBAUGRUPPE_QTY")]
    [Precision(19, 6)]
    public decimal? PhantomAssemblyGroupQuantity { get; set; }

    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersonId { get; set; }

    [Column("PRJUID")]
    public int? ProjectUid { get; set; }

    /// <summary>
    /// Typed as an int, not a bool or a date, so no conversion happens; callers see whatever
    /// integer the table stores.
    /// </summary>
    [Column("ANFZEIT_FIX")]
    public int? StartDateFixed { get; set; }

    [Column("MILESTONEDATE")]
    public DateTime? MilestoneDate { get; set; }

    [Column("MILESTONE")]
    [StringLength(20)]
    public string? Milestone { get; set; }

    [Column("RESOURCE_OPTIMIZATION")]
    public int? ResourceOptimization { get; set; }

    [Column("COSTEXTENTED")]
    public int? CostExtended { get; set; }

    [Column("KSTST_ID")]
    [StringLength(40)]
    public string? CostCenterId { get; set; }

    [Column("ANWEISUNGEN")]
    public string? Instructions { get; set; }

    [Column("Flags")]
    [StringLength(20)]
    public string? Flags { get; set; }

    /// <summary>
    /// The property name differs from its column MASTER_POS_ID. LINQ queries must use
    /// SlaveOpBelongsToMaster, and EF Core translates it to the column.
    /// </summary>
    [Column("MASTER_POS_ID")]
    public int? SlaveOpBelongsToMaster { get; set; }

    /// <summary>
    /// Also renamed: the database column is CardCode. The 30-character limit applies to the
    /// property.
    /// </summary>
    [Column("CardCode")]
    [StringLength(30)]
    public string? VendorCode { get; set; }

    [Column("FAG_ITEMCODE")]
    [StringLength(50)]
    public string? SubcontractItemCode { get; set; }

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

    /// <summary>
    /// UDF1 through UDF15 are fifteen separate 100-character columns, not a collection. Supporting
    /// another one means adding a property with its own Column attribute.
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

    [Column("PO_WHS")]
    [StringLength(20)]
    public string? PurchaseOrderWarehouse { get; set; }

    [Column("AGTYP")]
    [StringLength(20)]
    public string? OperationType { get; set; }

    [Column("BILD1")]
    [StringLength(100)]
    public string? Attachment1 { get; set; }

    [Column("BILD2")]
    [StringLength(100)]
    public string? Attachment2 { get; set; }

    [Column("BILD3")]
    [StringLength(100)]
    public string? Attachment3 { get; set; }

    [Column("NUMMER")]
    public int? Number { get; set; }

    /// <summary>
    /// Booked, Provided and Released are one-character strings like Active, so each needs a text
    /// comparison rather than a boolean test.
    /// </summary>
    [Column("GEBUCHT")]
    [StringLength(1)]
    public string? Booked { get; set; }

    [Column("BEREITGESTELLT")]
    [StringLength(1)]
    public string? Provided { get; set; }

    [Column("ISTZEIT")]
    public DateTime? ActualTime { get; set; }

    /// <summary>
    /// The good and scrap quantities come in pairs of plain and Ru columns, each decimal(19, 6) and
    /// nullable. Nothing in this class derives one from the other.
    /// </summary>
    [Column("QUANTITY_GOOD")]
    [Precision(19, 6)]
    public decimal? GoodQuantity { get; set; }

    [Column("QUANTITY_GOOD_RU")]
    [Precision(19, 6)]
    public decimal? GoodQuantityRu { get; set; }

    [Column("QUANTITY_SCRAP")]
    [Precision(19, 6)]
    public decimal? ScrapQuantityActual { get; set; }

    [Column("QUANTITY_SCRAP_RU")]
    [Precision(19, 6)]
    public decimal? ScrapQuantityActualRu { get; set; }

    [Column("RECEIPT_COUNT")]
    public int? ReceiptCount { get; set; }

    [Column("WORKTIME")]
    [Precision(19, 6)]
    public decimal? WorkTime { get; set; }

    [Column("ZEITGRAD")]
    [Precision(19, 6)]
    public decimal? TimeGrade { get; set; }

    [Column("ZEILENNUMMER")]
    public int? RowNumber { get; set; }

    [Column("TERMINUEBERSCHNEIDUNG")]
    public int? DateOverlap { get; set; }

    [Column("STRUKTURINFO")]
    [StringLength(255)]
    public string? StructureInfo { get; set; }

    [Column("LIEGEZEIT_ANFZEIT")]
    public DateTime? WaitStartDate { get; set; }

    [Column("LIEGEZEIT_ENDZEIT")]
    public DateTime? WaitEndDate { get; set; }

    [Column("UEBERGABE_ANFZEIT")]
    public DateTime? TransferStartDate { get; set; }

    [Column("UEBERGABE_ENDZEIT")]
    public DateTime? TransferEndDate { get; set; }

    [Column("CLOSE_DATE")]
    public DateTime? CloseDate { get; set; }

    [Column("CLOSE_FROM")]
    [StringLength(20)]
    public string? CloseFrom { get; set; }

    [Column("MILESTONE_RECEIPTUSER1")]
    [StringLength(25)]
    public string? MilestoneReceiptUser1 { get; set; }

    [Column("MILESTONE_RECEIPTUSER2")]
    [StringLength(25)]
    public string? MilestoneReceiptUser2 { get; set; }

    [Column("MILESTONE_RECEIPTTEXT")]
    public string? MilestoneReceiptText { get; set; }

    /// <summary>
    /// The per-minute costs and the Gk/Vk cost and percent pairs that follow are independent
    /// nullable decimals. Any totals built from them are computed outside this entity.
    /// </summary>
    [Column("GRENZKOSTEN_MINUTE")]
    [Precision(19, 6)]
    public decimal? MarginalCostPerMinute { get; set; }

    [Column("VOLLKOSTEN_MINUTE")]
    [Precision(19, 6)]
    public decimal? FullCostPerMinute { get; set; }

    [Column("TRGK")]
    [Precision(19, 6)]
    public decimal? SetupCostGk { get; set; }

    [Column("TRVK")]
    [Precision(19, 6)]
    public decimal? SetupCostVk { get; set; }

    [Column("TNGK")]
    [Precision(19, 6)]
    public decimal? TeardownCostGk { get; set; }

    [Column("TNVK")]
    [Precision(19, 6)]
    public decimal? TeardownCostVk { get; set; }

    [Column("THGK")]
    [Precision(19, 6)]
    public decimal? HandlingCostGk { get; set; }

    [Column("THVK")]
    [Precision(19, 6)]
    public decimal? HandlingCostVk { get; set; }

    [Column("PCOSTGK")]
    [Precision(19, 6)]
    public decimal? PersonCostGk { get; set; }

    [Column("PCOSTVK")]
    [Precision(19, 6)]
    public decimal? PersonCostVk { get; set; }

    [Column("TIMETYPE_GK_PZ")]
    [Precision(19, 6)]
    public decimal? TimeTypeGkPercent { get; set; }

    [Column("TIMETYPE_VK_PZ")]
    [Precision(19, 6)]
    public decimal? TimeTypeVkPercent { get; set; }

    [Column("TRTIMETYPE_GK_PZ")]
    [Precision(19, 6)]
    public decimal? SetupTimeTypeGkPercent { get; set; }

    [Column("TRTIMETYPE_VK_PZ")]
    [Precision(19, 6)]
    public decimal? SetupTimeTypeVkPercent { get; set; }

    [Column("TNTIMETYPE_GK_PZ")]
    [Precision(19, 6)]
    public decimal? TeardownTimeTypeGkPercent { get; set; }

    [Column("TNTIMETYPE_VK_PZ")]
    [Precision(19, 6)]
    public decimal? TeardownTimeTypeVkPercent { get; set; }

    [Column("THTIMETYPE_GK_PZ")]
    [Precision(19, 6)]
    public decimal? HandlingTimeTypeGkPercent { get; set; }

    [Column("THTIMETYPE_VK_PZ")]
    [Precision(19, 6)]
    public decimal? HandlingTimeTypeVkPercent { get; set; }

    [Column("PTIMETYPE_GK_PZ")]
    [Precision(19, 6)]
    public decimal? PersonTimeTypeGkPercent { get; set; }

    [Column("PTIMETYPE_VK_PZ")]
    [Precision(19, 6)]
    public decimal? PersonTimeTypeVkPercent { get; set; }

    [Column("FREIGABE")]
    [StringLength(1)]
    public string? Released { get; set; }

    /// <summary>
    /// Nothing in this class fills the created and modified columns. They are ordinary nullable
    /// properties and hold whatever value is assigned before saving or loaded from the row.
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

    // === Navigation ===
    public virtual WorkOrderPositionDB? Position { get; set; }
    /// <summary>
    /// The virtual navigations allow EF Core lazy-loading proxies to override them when that
    /// feature is enabled. Otherwise they stay null unless loaded explicitly, for example with
    /// Include.
    /// </summary>
    public virtual ResourceDB? Resource { get; set; }
    /// <summary>
    /// Four navigations share the TimeTypeDB type, so each needs its own foreign key pairing. Their
    /// names line up with ThTimeTypeId, TnTimeTypeId, TrTimeTypeId and TimeTypeId, while
    /// PTimeTypeId has no navigation.
    /// </summary>
    public virtual TimeTypeDB? ThTimeType { get; set; }
    public virtual TimeTypeDB? TnTimeType { get; set; }
    public virtual TimeTypeDB? TrTimeType { get; set; }
    public virtual TimeTypeDB? TimeType { get; set; }
}
