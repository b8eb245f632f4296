/*
 * Maps one routing step of a production work order onto the BEAS_FTAPL table through Entity
 * Framework Core data annotations, so EF Core reads and writes that table through this class. A
 * row is identified by three columns together, and the PrimaryKey attribute fixes their order as
 * DocEntry, LineNumber, PosId. The properties hold planned times and dates, scrap and lot
 * settings, subcontracting prices, actual quantities, cost rates and audit stamps. The class holds
 * no logic: every value is a plain column. Its navigation properties link a row to its work order
 * position, its resource and four time type records.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.Resource;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WorkOrder.WorkOrderRouting;

/// <summary>
/// SAP Business One Production Work Order Routing Table (BEAS_FTAPL)
/// Represents the routing step details for work orders (Arbeitsplatzdetails)
/// </summary>
[Table("BEAS_FTAPL")]
[PrimaryKey(nameof(DocEntry), nameof(LineNumber), nameof(PosId))]
[Auditable("WorkOrderRouting", Category = "Production")]
[NoPermissionResource("Covered by 'work-orders'")]
class WorkOrderRoutingDB
{
    // ====== PRIMARY KEYS ======

    [Key]
    [Column("BELNR_ID")]
    public int DocEntry { get; set; }

    /// <summary>
    /// Second key part. Because the PrimaryKey attribute on the class sets the order DocEntry,
    /// LineNumber, PosId, a key lookup such as DbSet.Find must pass the values in that same order,
    /// or it matches the wrong columns.
    /// </summary>
    [Key]
    [Column("BELPOS_ID")]
    public int LineNumber { get; set; }  // Position in work order (FK to BEAS_FAFVK_POS)

    /// <summary>
    /// Third key part. The key does not make PosId unique by itself: two steps may share a PosId
    /// under another DocEntry or LineNumber, and only all three values pick one row.
    /// </summary>
    [Key]
    [Column("POS_ID")]
    public int PosId { get; set; }  // Routing step position ID (internal key)

    // ====== Sort and Display ======

    [Column("SortId")]
    public int? SortId { get; set; }  // Sort order (allows manual reordering)

    /// <summary>
    /// No StringLength is given here, so this class sets no length limit for the description; only
    /// the column's own size applies.
    /// </summary>
    [Column("BEZ")]
    public string? Description { get; set; }

    /// <summary>
    /// Limited to 2048 characters, which is far longer than the other text columns in this class.
    /// </summary>
    [Column("CAFTINFO")]
    [StringLength(2048)]
    public string? CaftInfo { get; set; }

    /// <summary>
    /// Mapped as a non-nullable bool, unlike the one-character Y/N flags. Reading a row whose
    /// column is null into this property makes EF Core throw.
    /// </summary>
    [Column("ABGKZ")]
    public bool Closed { get; set; }  // Operation completion flag

    /// <summary>
    /// This is the only non-nullable string in the class. With nullable reference types on, EF Core
    /// treats it as required, so saving a row with it left null fails.
    /// </summary>
    [Column("AKTIV")]
    [StringLength(1)]
    public string Active { get; set; }  // Active status

    /// <summary>
    /// Only one character fits. Nothing in this class checks that the value is one of the letters
    /// named in the comment.
    /// </summary>
    [Column("BDE")]
    [StringLength(1)]
    public string? Bde { get; set; }  // BDE/BDA time recording flag (Y/N/E)

    // ====== Time Planning ======

    [Column("ANFZEIT")]
    public DateTime? StartDate { get; set; }  // Planned start time

    /// <summary>
    /// Up to 20 characters. The name follows EF Core's naming convention for a foreign key,
    /// navigation name plus Id, for the Resource navigation declared at the end of the class.
    /// </summary>
    [Column("APLATZ_ID")]
    [StringLength(20)]
    public string? ResourceId { get; set; }  // Workstation/Resource (FK to OAPLATZ.WERKSTAETTE_ID)

    /// <summary>
    /// Precision 19,6 allows 13 digits before the decimal point and 6 after, so
    /// 1234567890123.123456 fits and a seventh fractional digit is rounded by the database.
    /// </summary>
    [Column("THAPLATZ")]
    [Precision(19, 6)]
    public decimal? HandlingTime { get; set; }  // Handling/Preparation time

    /// <summary>
    /// Stored per unit rather than for the whole quantity. The total run time for a step is not
    /// held in any column of this class.
    /// </summary>
    [Column("TEAPLATZ")]
    [Precision(19, 6)]
    public decimal? PlannedRunTime { get; set; }  // Planned run time (per unit) — Runtime in DP

    [Column("TNAPLATZ")]
    [Precision(19, 6)]
    public decimal? TeardownTime { get; set; }  // Teardown time

    [Column("TRAPLATZ")]
    [Precision(19, 6)]
    public decimal? PlannedSetupTime { get; set; }  // Planned setup/tooling time

    /// <summary>
    /// Nothing in this class enforces the 0-100 range given in the comment. Any value within
    /// precision 19,6 is stored as it is.
    /// </summary>
    [Column("NUTZEN")]
    [Precision(19, 6)]
    public decimal? Utilization { get; set; }  // Capacity utilization (percentage 0-100)

    [Column("ANZAHL")]
    [Precision(19, 6)]
    public decimal? OperationCount { get; set; }  // Operation quantity/count

    [Column("MENGE_JE")]
    [Precision(19, 6)]
    public decimal? QuantityPer { get; set; }

    /// <summary>
    /// An integer, unlike the decimal time and quantity columns around it.
    /// </summary>
    [Column("MENGE_ZEITJE")]
    public int? TimePerQuantity { get; set; }  // Time unit definition

    [Column("ENDZEIT")]
    public DateTime? EndDate { get; set; }  // Planned completion time

    [Column("GESAMT_ANFZEIT")]
    public DateTime? TotalStartDate { get; set; }  // Total planned start (with setup)

    [Column("GESAMT_ENDZEIT")]
    public DateTime? TotalEndDate { get; set; }  // Total planned end (with handling)

    // ====== Visual Planning ======

    [Column("COLORID")]
    public int? ColorId { get; set; }

    /// <summary>
    /// Up to 100 characters; it stores a name only, not image data.
    /// </summary>
    [Column("BITMAPNAME")]
    [StringLength(100)]
    public string? BitmapName { get; set; }

    // ====== Position and Text ======

    [Column("POS_TEXT")]
    [StringLength(254)]
    public string? PositionText { get; set; }

    // ====== Time Type Codes ======

    [Column("THTIMETYPE_ID")]
    public string? ThTimeTypeId { get; set; }  // Handling time type

    /// <summary>
    /// Each of the TH, TN, TR and plain time type ids matches a TimeTypeDB navigation with the same
    /// name minus Id, which fits EF Core's foreign key naming convention.
    /// </summary>
    [Column("TNTIMETYPE_ID")]
    public string? TnTimeTypeId { get; set; }  // Teardown time type

    [Column("TRTIMETYPE_ID")]
    public string? TrTimeTypeId { get; set; }  // Setup time type

    /// <summary>
    /// Has no StringLength, like the TH, TN and TR ids; only PTimeTypeId below caps its length.
    /// </summary>
    [Column("TIMETYPE_ID")]
    public string? TimeTypeId { get; set; }  // Runtime type

    /// <summary>
    /// Capped at 20 characters and, unlike the other four time type ids, has no navigation property
    /// in this class.
    /// </summary>
    [Column("PTIMETYPE_ID")]
    [StringLength(20)]
    public string? PTimeTypeId { get; set; }  // Person time type

    // ====== Operation Management ======

    [Column("AG_ID")]
    [StringLength(20)]
    public string? OperationCode { get; set; }  // Operation code

    [Column("BOM_LINK")]
    public string? BomLink { get; set; }

    /// <summary>
    /// Precision 19,6 like the time columns. The unit in the comment is not checked or converted
    /// here.
    /// </summary>
    [Column("UEBLGRZ")]
    [Precision(19, 6)]
    public decimal? OverlapLimit { get; set; }  // Overlap limit (minutes)

    // ====== Scrap Calculation ======

    [Column("MENGENAUSSCHUSS")]
    [Precision(19, 6)]
    public decimal? ScrapFixedQty { get; set; }  // Fixed scrap quantity

    /// <summary>
    /// Stored as entered. How it combines with ScrapFixedQty is not computed anywhere in this
    /// class.
    /// </summary>
    [Column("AUSSCHUSSFAKTOR")]
    [Precision(19, 6)]
    public decimal? ScrapPercent { get; set; }  // Scrap percentage

    [Column("ANZLS")]
    [Precision(19, 6)]
    public decimal? LotSize { get; set; }  // Lot size

    [Column("TL")]
    [Precision(19, 6)]
    public decimal? PartialLotSize { get; set; }  // Partial lot size

    // ====== Quality Control ======

    [Column("QS_ID")]
    [StringLength(50)]
    public string? QualityControlId { get; set; }  // Quality control operation code

    // ====== Confirmation and Inventory ======

    [Column("RM_FAKTOR")]
    [Precision(27, 12)]
    public decimal? ConfirmFactor { get; set; }  // Confirmation factor

    /// <summary>
    /// Goes with ConfirmFactor just above, whose precision 27,12 allows 15 integer digits and 12
    /// fractional digits, finer than the 19,6 used elsewhere.
    /// </summary>
    [Column("RM_ME_ID")]
    [StringLength(20)]
    public string? ConfirmInUnits { get; set; }  // Confirm in these units

    // ====== Multi-Machine Allocation ======

    [Column("MEHRMASCHINENBELEGUNG")]
    [StringLength(1)]
    public string? MultiMachineAllocation { get; set; }  // Multi-machine allocation flag (Y/N)

    /// <summary>
    /// Kept apart from the one-character flag above. The class does not tie the count to whether
    /// that flag is set.
    /// </summary>
    [Column("MEHRMASCHINENBELEGUNG_ANZ")]
    [Precision(19, 6)]
    public decimal? MultiMachineAllocationQty { get; set; }  // Number of parallel machines

    [Column("TR2APLATZ")]
    [Precision(19, 6)]
    public decimal? SetupTime2 { get; set; }  // Setup time for parallel/repeat work

    /// <summary>
    /// Holds a PosId value and has no navigation property, so the step it refers to must be fetched
    /// by key.
    /// </summary>
    [Column("POS_ID_ORIGINAL")]
    public int? OriginalPositionId { get; set; }  // Original position ID (when copying)

    [Column("ZEITAUFNKZ")]
    [StringLength(20)]
    public string? TimeRecordingFlag { get; set; }  // Time recording flag

    [Column("ZEITAUFNDAT")]
    public DateTime? TimeRecordingDate { get; set; }  // BDE time recording date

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
    /// Stored as a short, so values outside -32768 to 32767 cannot be held.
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

    /// <summary>
    /// Together with the group code above and the quantity below, this describes a phantom assembly
    /// group. The three are independent nullable columns with no rule tying them together.
    /// </summary>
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
    /// Stored as an integer rather than a bool or a Y/N string.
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
    public string? Instructions { get; set; }  // Internal instructions

    [Column("Flags")]
    [StringLength(20)]
    public string? Flags { get; set; }

    /// <summary>
    /// Holds the PosId of another step. No navigation is declared, so the parent row must be loaded
    /// separately, using this value together with the same document keys.
    /// </summary>
    [Column("MASTER_POS_ID")]
    public int? SlaveOpBelongsToMaster { get; set; }  // Parent operation position

    [Column("CardCode")]
    [StringLength(30)]
    public string? VendorCode { get; set; }

    [Column("FAG_ITEMCODE")]
    [StringLength(50)]
    public string? SubcontractItemCode { get; set; }

    /// <summary>
    /// The subcontract price, the price per quantity, the minimum price and the transport price are
    /// all plain stored values. This class does no pricing arithmetic with them.
    /// </summary>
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
    /// An integer type code for the transport price, stored next to the amount column above it.
    /// </summary>
    [Column("FAG_TRANSPORTPRICEA")]
    public int? SubcontractTransportPriceType { get; set; }

    [Column("FAG_CURRENCY")]
    [StringLength(6)]
    public string? SubcontractCurrency { get; set; }

    /// <summary>
    /// UDF1 through UDF15 each map to a column of the same name and are capped at 100 characters.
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

    /// <summary>
    /// Separate from RowNumber further below. The two are distinct nullable integer columns.
    /// </summary>
    [Column("NUMMER")]
    public int? Number { get; set; }

    // ====== Status Flags ======

    [Column("GEBUCHT")]
    [StringLength(1)]
    public string? Booked { get; set; }  // Booking flag (Y/N)

    /// <summary>
    /// One character, like Booked. Nothing here makes the two flags depend on each other.
    /// </summary>
    [Column("BEREITGESTELLT")]
    [StringLength(1)]
    public string? Provided { get; set; }  // Provided flag (Y/N)

    // ====== Actual Values (Ist/Plan Comparison) ======

    [Column("ISTZEIT")]
    public DateTime? ActualTime { get; set; }  // Actual date/time when operation recorded

    [Column("QUANTITY_GOOD")]
    [Precision(19, 6)]
    public decimal? GoodQuantity { get; set; }  // Actual good quantity

    /// <summary>
    /// Each RU column sits next to its base quantity, with the same precision, as a separate stored
    /// value.
    /// </summary>
    [Column("QUANTITY_GOOD_RU")]
    [Precision(19, 6)]
    public decimal? GoodQuantityRu { get; set; }

    [Column("QUANTITY_SCRAP")]
    [Precision(19, 6)]
    public decimal? ScrapQuantityActual { get; set; }  // Actual scrap quantity

    [Column("QUANTITY_SCRAP_RU")]
    [Precision(19, 6)]
    public decimal? ScrapQuantityActualRu { get; set; }

    /// <summary>
    /// Nullable like the other actual-value columns, so a step with no recorded receipts may hold
    /// null rather than zero.
    /// </summary>
    [Column("RECEIPT_COUNT")]
    public int? ReceiptCount { get; set; }

    [Column("WORKTIME")]
    [Precision(19, 6)]
    public decimal? WorkTime { get; set; }  // Actual time recording

    /// <summary>
    /// Uses the same precision as WorkTime. No value is derived from WorkTime here.
    /// </summary>
    [Column("ZEITGRAD")]
    [Precision(19, 6)]
    public decimal? TimeGrade { get; set; }  // Time grade

    [Column("ZEILENNUMMER")]
    public int? RowNumber { get; set; }  // Line number

    [Column("TERMINUEBERSCHNEIDUNG")]
    public int? DateOverlap { get; set; }  // Date overlap indicator

    [Column("STRUKTURINFO")]
    [StringLength(255)]
    public string? StructureInfo { get; set; }

    [Column("LIEGEZEIT_ANFZEIT")]
    public DateTime? WaitStartDate { get; set; }  // Waiting period start

    [Column("LIEGEZEIT_ENDZEIT")]
    public DateTime? WaitEndDate { get; set; }  // Waiting period end

    [Column("UEBERGABE_ANFZEIT")]
    public DateTime? TransferStartDate { get; set; }  // Transfer period start

    [Column("UEBERGABE_ENDZEIT")]
    public DateTime? TransferEndDate { get; set; }  // Transfer period end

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

    // ====== Cost Calculation (Kostenrechnung) ======

    [Column("GRENZKOSTEN_MINUTE")]
    [Precision(19, 6)]
    public decimal? MarginalCostPerMinute { get; set; }

    [Column("VOLLKOSTEN_MINUTE")]
    [Precision(19, 6)]
    public decimal? FullCostPerMinute { get; set; }

    /// <summary>
    /// The cost columns pair a GK and a VK value for each time group, and their prefixes match the
    /// time columns: TR setup, TN teardown, TH handling, P person.
    /// </summary>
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

    /// <summary>
    /// An integer switch stored beside the person cost pair. The class does not use it to pick
    /// either value.
    /// </summary>
    [Column("PCOSTAKTIV")]
    public int? PersonCostActive { get; set; }

    [Column("PCOSTVK")]
    [Precision(19, 6)]
    public decimal? PersonCostVk { get; set; }

    /// <summary>
    /// Each time type has a GK and a VK percentage pair, following the same TR, TN, TH and P
    /// prefixes as the time type id columns.
    /// </summary>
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

    // ====== Status and Workflow ======

    [Column("FREIGABE")]
    [StringLength(1)]
    public string? Released { get; set; }  // Release flag (Y/N)

    // ====== Audit Fields ======

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>
    /// The created and modified user columns each hold up to 25 characters. Nothing in this class
    /// fills the timestamps, so whatever writes the row must set them.
    /// </summary>
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }

    // ====== Navigation Properties ======

    public virtual WorkOrderPositionDB? Position { get; set; }

    /// <summary>
    /// Matches ResourceId by EF Core's naming convention. It stays null unless loaded, even when
    /// ResourceId holds a value.
    /// </summary>
    public virtual ResourceDB? Resource { get; set; }

    /// <summary>
    /// All four time type navigations use the same TimeTypeDB type. Each is tied by name to its own
    /// id column (ThTimeTypeId, TnTimeTypeId, TrTimeTypeId, TimeTypeId).
    /// </summary>
    public virtual TimeType.TimeTypeDB? ThTimeType { get; set; }

    public virtual TimeType.TimeTypeDB? TnTimeType { get; set; }

    public virtual TimeType.TimeTypeDB? TrTimeType { get; set; }

    public virtual TimeType.TimeTypeDB? TimeType { get; set; }
}
