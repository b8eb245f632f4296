/*
 * Maps one row of the BEAS_FTPOS table for Entity Framework Core, identified by the pair DocEntry
 * and LineNumber, so several positions share one work order header. Property names differ from the
 * column names; LINQ queries use the property names, and EF translates them to the columns given
 * in the Column attributes. Navigations join the row to its work order header, item, unit of
 * measure, routing status rows and routing operations. Nearly every column is nullable, so readers
 * must handle missing values.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition;

/// <summary>
/// Marks the entity for auditing under the name WorkOrderPosition in the Production category, and
/// declares that it has no permission resource of its own, relying on 'work-order-positions'.
/// </summary>
[Auditable("WorkOrderPosition", Category = "Production")]
[NoPermissionResource(
    "Covered by 'work-order-positions'",
    CoveredBy = "work-order-positions")]
[Table("BEAS_FTPOS")]
[PrimaryKey(nameof(DocEntry), nameof(LineNumber))]
internal class WorkOrderPositionDB
{
	/// <summary>
	/// Both this and LineNumber carry Key, while PrimaryKey fixes the composite key order as
	/// DocEntry then LineNumber; a row such as (100, 3) is unique only as a pair.
	/// </summary>
	[Key]
	[Column("BELNR_ID")]
	public int DocEntry { get; set; }

	/// <summary>
	/// DocEntry doubles as the foreign key to the header, so a position cannot point at a different
	/// work order than the one in its own key.
	/// </summary>
	[ForeignKey(nameof(DocEntry))]
	public virtual WorkOrder.WorkOrderDB Header { get; set; }

	[Key]
	[Column("BELPOS_ID")]
	public int LineNumber { get; set; }

	/// <summary>
	/// The column named DocEntry maps to BaseEntry, not to the DocEntry property, which maps to
	/// BELNR_ID; raw SQL against this table must use the column names.
	/// </summary>
	[Column("DocEntry")]
	public int? BaseEntry { get; set; }

	[Column("BaseDocNum")]
	public int? BaseDocNum { get; set; }

	[Column("BaseLine")]
	public int? BaseLine { get; set; }

	[Column("BaseType")]
	public string? BaseType { get; set; }

	[Column("ItemCode")]
	[StringLength(50)]
	public string? ItemCode { get; set; }

	/// <summary>
	/// ItemCode is nullable, so the item relationship is optional and Item stays null when ItemCode
	/// is null or the navigation is not loaded.
	/// </summary>
	[ForeignKey(nameof(ItemCode))]
	internal virtual Item.ItemDB? Item { get; set; }

	[Column("ItemName")]
	[StringLength(255)]
	public string? ItemName { get; set; }

	[Column("ANFZEIT")]
	public DateTime? StartDate { get; set; }

	[Column("ENDZEIT")]
	public DateTime? EndDate { get; set; }

	[Column("ISTZEIT")]
	public DateTime? IstZeit { get; set; }

	[Column("RECEIPT_COUNT")]
	public int? ReceiptCount { get; set; }

	[Column("WORKTIME")]
	public decimal? WorkTime { get; set; }

	/// <summary>
	/// Single-character text flag rather than a bool; compare the string and expect null.
	/// </summary>
	[Column("DRUCKKZ")]
	[StringLength(1)]
	public string? PrintFlag { get; set; }

	[Column("PrintDate")]
	public DateTime? PrintDate { get; set; }

	[Column("LIEFERDATUM")]
	public DateTime? DeliveryDate { get; set; }

	/// <summary>
	/// Planned and made quantities are both nullable, and a lifted difference with a null operand
	/// is null, for example 10 - null gives null.
	/// </summary>
	[Column("MENGE")]
	public decimal? QuantityPlanned { get; set; }

	[Column("GEL_MENGE")]
	public decimal? QuantityMade { get; set; }

	/// <summary>
	/// Parent links are plain integers with no navigation or foreign key, so the model does not
	/// check that the referenced line or operation exists.
	/// </summary>
	[Column("ZU_BELPOS_ID")]
	public int? ParentLineNumber { get; set; }

	[Column("ZU_POS_ID")]
	public int? ParentOperationId { get; set; }

	[Column("STUFE")]
	public short? Stage { get; set; }

	[Column("ME_VERBRAUCH")]
	[StringLength(20)]
	public string? UnitOfMeasureCode { get; set; }

	/// <summary>
	/// Only the consumption unit has a navigation; StockUnitOfMeasureCode below is a plain code
	/// without one.
	/// </summary>
	[ForeignKey(nameof(UnitOfMeasureCode))]
	internal virtual UnitOfMeasure.UnitOfMeasureBeasDB? UnitOfMeasure { get; set; }

	[Column("ME_LAGER")]
	[StringLength(20)]
	public string? StockUnitOfMeasureCode { get; set; }

	/// <summary>
	/// Non-nullable bool, so the column must hold values EF can read as a bool; ClosedDate and
	/// ClosedUser store when and by whom separately.
	/// </summary>
	[Column("ABGKZ")]
	public bool Closed { get; set; }

	[Column("STATUS_ID")]
	[StringLength(20)]
	public string? StatusId { get; set; }

	[Column("WhsCode")]
	[StringLength(20)]
	public string? WarehouseCode { get; set; }

	[Column("BarCode")]
	[StringLength(10)]
	public string? Barcode { get; set; }

	[Column("MENGE_BESTELLT")]
	public decimal? QuantityOrdered { get; set; }

	[Column("MENGE_VERBRAUCH")]
	public decimal? QuantityConsumption { get; set; }

	/// <summary>
	/// Precision 19,6 allows 13 digits before the decimal point and 6 after, so 0.1234567 cannot be
	/// kept exactly and loses its seventh place.
	/// </summary>
	[Column("MENGE_VERSCHNITT")]
	[Precision(19, 6)]
	public decimal? QuantityWaste { get; set; }

	[Column("SHORTVARIANT")]
	[StringLength(20)]
	public string? ShortVariant { get; set; }

	[Column("VRI")]
	public int? VariantRoutingIndex { get; set; }

	[Column("BPLId")]
	public int? BranchId { get; set; }

	[Column("AUFTRAGPOS")]
	public int? SalesOrderLine { get; set; }

	[Column("AUFTRAGINT")]
	public int? SalesOrderDocNum { get; set; }

	[Column("AUFTRAGHERKUNFT")]
	[StringLength(1)]
	public string? SalesOrderOrigin { get; set; }

	[Column("BASELINE2")]
	public int? BaseLine2 { get; set; }

	[Column("ANFZEIT_FIX")]
	[StringLength(1)]
	public string? StartDateFixed { get; set; }

	[Column("ACCOUNT_ITEM")]
	[StringLength(15)]
	public string? AccountItem { get; set; }

	[Column("FromWhsCode")]
	[StringLength(20)]
	public string? FromWarehouseCode { get; set; }

	[Column("LotSizeId")]
	public int? LotSizeId { get; set; }

	[Column("DISPO")]
	[StringLength(1)]
	public string? PlanningMethod { get; set; }

	[Column("InvntItem")]
	[StringLength(1)]
	public string? InventoryItem { get; set; }

	/// <summary>
	/// These switches are nullable ints rather than bools, so a caller must decide how null
	/// compares with 0 and 1.
	/// </summary>
	[Column("STARTBOOKING")]
	public int? StartBooking { get; set; }

	[Column("STARTTIMEREQUEST")]
	public int? StartTimeRequest { get; set; }

	[Column("STARTDISPOSITION")]
	public int? StartDisposition { get; set; }

	[Column("Confirmed")]
	public int? Confirmed { get; set; }

	[Column("CanModifyWo")]
	public int? CanModifyWo { get; set; }

	[Column("STARTCAPACITYPLANUNG")]
	public int? StartCapacityPlanning { get; set; }

	[Column("U_znr")]
	[StringLength(50)]
	public string? DrawingNumber { get; set; }

	[Column("U_beas_ver")]
	[StringLength(20)]
	public string? Version { get; set; }

	[Column("Project")]
	[StringLength(20)]
	public string? Project { get; set; }

	[Column("PRJUID")]
	public int? ProjectTaskUid { get; set; }

	[Column("DIN")]
	[StringLength(50)]
	public string? Din { get; set; }

	[Column("WST_ID")]
	[StringLength(20)]
	public string? RawMaterialId { get; set; }

	[Column("Match")]
	[StringLength(50)]
	public string? MatchCode { get; set; }

	[Column("RevisionLevel")]
	[StringLength(30)]
	public string? RevisionLevel { get; set; }

	[Column("RoutingId")]
	[StringLength(60)]
	public string? RoutingId { get; set; }

	[Column("StlItemCode")]
	[StringLength(60)]
	public string? StlItemCode { get; set; }

	[Column("VARIANTE")]
	public string? Configuration { get; set; }

	[Column("STARTZEIT_STRUKTUR")]
	public DateTime? StartStructureDate { get; set; }

	[Column("STARTZEIT")]
	public DateTime? StartDatePlanned { get; set; }

	[Column("FERTIGUNG_GEBUCHT")]
	[Precision(19, 6)]
	public decimal? Complete { get; set; }

	[Column("GRUPPE")]
	[StringLength(50)]
	public string? GroupCode { get; set; }

	[Column("ZUSATZTEXT")]
	[StringLength(4000)]
	public string? AdditionalText { get; set; }

	[Column("CHARGE_ID")]
	[StringLength(30)]
	public string? BatchId { get; set; }

	[Column("SORTIERUNG")]
	public int? SortOrder { get; set; }

	[Column("ABGKZ_DATE")]
	public DateTime? ClosedDate { get; set; }

	[Column("ABGKZ_USER")]
	[StringLength(25)]
	public string? ClosedUser { get; set; }

	/// <summary>
	/// Fifteen free-text fields, each capped at 100 characters by StringLength.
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
	/// Creation and change stamps and users are plain columns here; nothing in this class fills
	/// them.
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

	[Column("MENGE_FERTIG_MAUELL")]
	[Precision(19, 6)]
	public decimal? ManualFinishedQty { get; set; }

	[Column("ME_UMR")]
	[Precision(19, 6)]
	public decimal? UnitConversionFactor { get; set; }

	[Column("QS_ID")]
	public string? QcInspectionPlanId { get; set; }

	[Column("SCHEMA_ID")]
	public string? SchemaId { get; set; }

	[Column("VKPREIS")]
	[Precision(19, 6)]
	public decimal? SalesPrice { get; set; }

	[Column("ACCOUNT_WIP")]
	public string? AccountWip { get; set; }

	[Column("ACCOUNT_VARIANCE")]
	public string? AccountVariance { get; set; }

	[Column("STANDARDCOST_NR")]
	public int? StandardCostId { get; set; }

	[Column("EXPANDALL")]
	public int? AlwaysBreakdownSubassemblies { get; set; }

	[Column("KALKBELNR_ID")]
	public int? PrecalculationId { get; set; }

	[Column("KALKPOS")]
	public int? PrecalculationLine { get; set; }

	[Column("BINCODE")]
	[StringLength(228)]
	public string? BinCode { get; set; }

	/// <summary>
	/// No StringLength, so the length is left to the column type.
	/// </summary>
	[Column("DOCUMENTS")]
	public string? Documents { get; set; }

	// Navigation properties for EF Core relationships

	[InverseProperty("Position")]
	public virtual ICollection<Views.WorkOrderRoutingStatus.WorkOrderRoutingStatusDB> RoutingStatuses { get; set; } = new HashSet<Views.WorkOrderRoutingStatus.WorkOrderRoutingStatusDB>();

	/// <summary>
	/// Unlike RoutingStatuses, this collection has no InverseProperty, so EF Core pairs it with the
	/// routing entity by convention; both collections start as empty sets, never null on a new
	/// instance.
	/// </summary>
	public virtual ICollection<WorkOrderRouting.WorkOrderRoutingDB> Operations { get; set; } = new HashSet<WorkOrderRouting.WorkOrderRoutingDB>();
}
