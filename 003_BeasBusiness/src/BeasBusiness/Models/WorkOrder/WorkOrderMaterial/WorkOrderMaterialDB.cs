using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderMaterial;

/// <summary>
/// Material (BOM) positions within a production order.
/// Maps to SAP's BEAS_FTSTL table joined with Item metadata.
/// 
/// Matches the Vue ProductionOrderMaterial interface exactly.
/// Each row represents one material requirement/consumption position.
/// </summary>
[Table("BEAS_FTSTL")]
[PrimaryKey(nameof(DocEntry), nameof(LineNumber), nameof(BomLineId))]
[BeasBusiness.Models.Audit.Auditable("WorkOrderMaterial", Category = "Production")]
[NoPermissionResource("Covered by 'work-orders'")]
internal class WorkOrderMaterialDB
{
    /// <summary>
    /// Production order document number (BELNR_ID).
    /// Foreign key to WorkOrderDB.
    /// </summary>
    [Key]
    [Column("BELNR_ID")]
    public int DocEntry { get; set; }
    
    /// <summary>
    /// Production order line number (BELPOS_ID).
    /// Part of composite key with DocEntry and BomLineId.
    /// </summary>
    [Key]
    [Column("BELPOS_ID")]
    public int LineNumber { get; set; }
    
    /// <summary>
    /// BOM line position ID (POS_ID).
    /// Third part of composite PK: (DocEntry, LineNumber, BomLineId).
    /// </summary>
    [Key]
    [Column("POS_ID")]
    public int BomLineId { get; set; }
    
    /// <summary>
    /// Item code (ART1_ID).
    /// Links to the actual material/item in SAP.
    /// </summary>
    [Column("ART1_ID")]
    [StringLength(50)]
    public string? ItemCode { get; set; }
    
    /// <summary>
    /// Item description/name.
    /// Comes from aliased ItemMasterData.ItemName in SAP.
    /// </summary>
    [Column("ItemName")]
    [StringLength(200)]
    public string? ItemName { get; set; }
    
    /// <summary>
    /// Raw material ID (WST_ID).
    /// </summary>
    [Column("WST_ID")]
    [StringLength(20)]
    public string? RawMaterialId { get; set; }
    
    /// <summary>
    /// Match code for item search.
    /// </summary>
    [Column("Match")]
    [StringLength(50)]
    public string? MatchCode { get; set; }
    
    /// <summary>
    /// Raw material group (GRUPPE).
    /// </summary>
    [Column("GRUPPE")]
    [StringLength(20)]
    public string? Group { get; set; }
    
    /// <summary>
    /// Sequence number within order (NUMMER).
    /// Used for display ordering.
    /// </summary>
    [Column("NUMMER")]
    public int? Number { get; set; }
    
    /// <summary>
    /// Project code (PrjCode).
    /// </summary>
    [Column("PrjCode")]
    [StringLength(20)]
    public string? Project { get; set; }
    
    /// <summary>
    /// Custom action JSON info (CAFTINFO).
    /// Used for BBD pricing and other custom actions.
    /// </summary>
    [Column("CAFTINFO")]
    [StringLength(2048)]
    public string? CaftInfo { get; set; }
    
    /// <summary>
    /// Position text/description (POS_TEXT).
    /// </summary>
    [Column("POS_TEXT")]
    [StringLength(200)]
    public string? PositionText { get; set; }
    
    /// <summary>
    /// Sort ID for ordering (SortId).
    /// </summary>
    [Column("SortId")]
    public int? SortId { get; set; }
    
    /// <summary>
    /// Target production line number (ZU_BELPOS_ID).
    /// Used for reservation assignment.
    /// </summary>
    [Column("ZU_BELPOS_ID")]
    public int? ToLineNumber { get; set; }
    
    /// <summary>
    /// BBD (best-by date) option (BBD_OPTION).
    /// </summary>
    [Column("BBD_OPTION")]
    [StringLength(1)]
    public string? BbdOption { get; set; }
    
    /// <summary>
    /// Original position ID for split materials (POS_ID_ORIGINAL).
    /// </summary>
    [Column("POS_ID_ORIGINAL")]
    public int? OriginalPositionId { get; set; }
    
    /// <summary>
    /// DIN standard (DIN).
    /// </summary>
    [Column("DIN")]
    [StringLength(50)]
    public string? DinStandard { get; set; }
    
    /// <summary>
    /// Phantom assembly group (SCHEINBAUGRUPPE).
    /// </summary>
    [Column("SCHEINBAUGRUPPE")]
    [StringLength(50)]
    public string? PhantomAssemblyGroup { get; set; }
    
    /// <summary>
    /// Phantom assembly group position (SCHEINBAUGRUPPE_POS).
    /// </summary>
    [Column("SCHEINBAUGRUPPE_POS")]
    public int? PhantomAssemblyGroupPosition { get; set; }
    
    /// <summary>
    /// Phantom assembly group quantity (SCHEINBAUGRUPPE_QTY).
    /// </summary>
    [Column("SCHEINBAUGRUPPE_QTY")]
    [Precision(19, 6)]
    public decimal? PhantomAssemblyGroupQuantity { get; set; }
    
    /// <summary>
    /// Operation ID linking to WorkOrderPropertyDB (APLANPOS_ID).
    /// </summary>
    [Column("APLANPOS_ID")]
    public int? OperationId { get; set; }
    
    /// <summary>
    /// Closed flag (ABGKZ).
    /// </summary>
    [Column("ABGKZ")]
    public bool Closed { get; set; }
    
    /// <summary>
    /// Stock quantity (MENGE_LAGER).
    /// </summary>
    [Column("MENGE_LAGER")]
    [Precision(19, 6)]
    public decimal? StockQuantity { get; set; }
    
    /// <summary>
    /// Consumption quantity (MENGE_VERBRAUCH).
    /// </summary>
    [Column("MENGE_VERBRAUCH")]
    [Precision(19, 6)]
    public decimal? ConsumptionQuantity { get; set; }
    
    /// <summary>
    /// Quantity per unit (MENGE_JE).
    /// </summary>
    [Column("MENGE_JE")]
    [Precision(19, 6)]
    public decimal? QuantityPer { get; set; }
    
    /// <summary>
    /// Waste quantity (MENGE_VERSCHNITT_VE).
    /// </summary>
    [Column("MENGE_VERSCHNITT_VE")]
    [Precision(19, 6)]
    public decimal? WasteQuantity { get; set; }
    
    /// <summary>
    /// Unit conversion factor (ME_UMR).
    /// </summary>
    [Column("ME_UMR")]
    [Precision(19, 6)]
    public decimal? UnitConversionFactor { get; set; }
    
    /// <summary>
    /// Scrap quantity (AUSSCHUSS).
    /// </summary>
    [Column("AUSSCHUSS")]
    [Precision(19, 6)]
    public decimal? Scrap { get; set; }
    
    /// <summary>
    /// Input quantity (INPUT_QTY).
    /// </summary>
    [Column("INPUT_QTY")]
    [Precision(19, 6)]
    public decimal? InputQuantity { get; set; }
    
    /// <summary>
    /// Input unit (INPUT_UNIT).
    /// </summary>
    [Column("INPUT_UNIT")]
    [StringLength(20)]
    public string? InputUnit { get; set; }
    
    /// <summary>
    /// Input factor (INPUT_FACTOR).
    /// </summary>
    [Column("INPUT_FACTOR")]
    [Precision(27, 12)]
    public decimal? InputFactor { get; set; }
    
    /// <summary>
    /// Scrap percentage (ScrapPercent).
    /// </summary>
    [Column("ScrapPercent")]
    [Precision(19, 6)]
    public decimal? ScrapPercent { get; set; }
    
    /// <summary>
    /// Waste quantity warehouse unit (MENGE_VERSCHNITT_LA).
    /// </summary>
    [Column("MENGE_VERSCHNITT_LA")]
    [Precision(19, 6)]
    public decimal? WasteQuantityWarehouse { get; set; }
    
    /// <summary>
    /// Consumption unit of measure (ME_VERBRAUCH).
    /// </summary>
    [Column("ME_VERBRAUCH")]
    [StringLength(20)]
    public string? ConsumptionUnit { get; set; }
    
    /// <summary>
    /// Warehouse unit of measure (ME_LAGER).
    /// </summary>
    [Column("ME_LAGER")]
    [StringLength(20)]
    public string? WarehouseUnit { get; set; }
    
    /// <summary>
    /// Density (DICHTE).
    /// </summary>
    [Column("DICHTE")]
    [Precision(27, 12)]
    public decimal? Density { get; set; }
    
    /// <summary>
    /// Form (FORM).
    /// </summary>
    [Column("FORM")]
    [StringLength(1)]
    public string? Form { get; set; }
    
    /// <summary>
    /// Planning method (DISPO).
    /// </summary>
    [Column("DISPO")]
    [StringLength(1)]
    public string? PlanningMethod { get; set; }
    
    /// <summary>
    /// Planning system no sub-material (PlaningSysNoSubMaterial).
    /// </summary>
    [Column("PlaningSysNoSubMaterial")]
    public int? PlaningSysNoSubMaterial { get; set; }
    
    /// <summary>
    /// Only reservation flag (OnlyReservation).
    /// </summary>
    [Column("OnlyReservation")]
    public int? OnlyReservation { get; set; }

    /// <summary>
    /// Rest charge off quantity (RestChargeOff).
    /// </summary>
    [Column("RestChargeOff")]
    [Precision(19, 6)]
    public decimal? RestChargeOff { get; set; }
    
    /// <summary>
    /// Delivery date (DELIVERYDATE).
    /// </summary>
    [Column("DELIVERYDATE")]
    public DateTime? DeliveryDate { get; set; }
    
    /// <summary>
    /// Project UID (PRJUID).
    /// </summary>
    [Column("PRJUID")]
    public int? ProjectUid { get; set; }
    
    /// <summary>
    /// Provided flag (BEREITGESTELLT).
    /// </summary>
    [Column("BEREITGESTELLT")]
    [StringLength(1)]
    public string? Provided { get; set; }
    
    /// <summary>
    /// Material cost (MATERIALKOSTEN).
    /// </summary>
    [Column("MATERIALKOSTEN")]
    [Precision(19, 6)]
    public decimal? MaterialCost { get; set; }
    
    /// <summary>
    /// Marginal cost surcharge (GK_ZUSCHLAG).
    /// </summary>
    [Column("GK_ZUSCHLAG")]
    [Precision(19, 6)]
    public decimal? MarginalCostSurcharge { get; set; }
    
    /// <summary>
    /// Full cost surcharge (VK_ZUSCHLAG).
    /// </summary>
    [Column("VK_ZUSCHLAG")]
    [Precision(19, 6)]
    public decimal? FullCostSurcharge { get; set; }
    
    /// <summary>
    /// Short variant flag (SHORTVARIANT).
    /// </summary>
    [Column("SHORTVARIANT")]
    [StringLength(1)]
    public string? ShortVariant { get; set; }
    
    /// <summary>
    /// VRI (VRI).
    /// </summary>
    [Column("VRI")]
    public int? Vri { get; set; }
    
    /// <summary>
    /// User text (UserText).
    /// Used by BBD pricing to flag lines requiring reprice.
    /// </summary>
    [Column("UserText")]
    [StringLength(255)]
    public string? UserText { get; set; }
    
    /// <summary>
    /// Info field (INFO).
    /// </summary>
    [Column("INFO")]
    [StringLength(50)]
    public string? Info { get; set; }
    
    /// <summary>
    /// Don't book scrap flag (DontBookScrap).
    /// </summary>
    [Column("DontBookScrap")]
    public int? DontBookScrap { get; set; }
    
    /// <summary>
    /// Booked quantity (BookedQty).
    /// </summary>
    [Column("BookedQty")]
    [Precision(19, 6)]
    public decimal? BookedQuantity { get; set; }
    
    /// <summary>
    /// Dimension 1 (ABM1).
    /// </summary>
    [Column("ABM1")]
    [Precision(19, 6)]
    public decimal? Dimension1 { get; set; }
    
    /// <summary>
    /// Dimension 2 (ABM2).
    /// </summary>
    [Column("ABM2")]
    [Precision(19, 6)]
    public decimal? Dimension2 { get; set; }
    
    /// <summary>
    /// Dimension 3 (ABM3).
    /// </summary>
    [Column("ABM3")]
    [Precision(19, 6)]
    public decimal? Dimension3 { get; set; }
    
    /// <summary>
    /// Warehouse code assigned for this line (WhsCode).
    /// </summary>
    [Column("WhsCode")]
    [StringLength(20)]
    public string? WarehouseCode { get; set; }
    
    /// <summary>
    /// Bin location code assigned for this line (BINCODE).
    /// </summary>
    [Column("BINCODE")]
    [StringLength(228)]
    public string? BinCode { get; set; }
    
    /// <summary>
    /// Color ID for visual status indicator (COLORID).
    /// </summary>
    [Column("COLORID")]
    public int? ColorId { get; set; }
    
    /// <summary>
    /// Bitmap name for status icon (BITMAPNAME).
    /// </summary>
    [Column("BITMAPNAME")]
    [StringLength(50)]
    public string? StatusIcon { get; set; }
    
    /// <summary>
    /// Round type for rounding calculations (ROUND_TYPE).
    /// </summary>
    [Column("ROUND_TYPE")]
    public int? RoundType { get; set; }
    
    /// <summary>
    /// Round decimals for rounding calculations (ROUND_DEC).
    /// </summary>
    [Column("ROUND_DEC")]
    public int? RoundDecimals { get; set; }
    
    /// <summary>
    /// Raw material revision/version (U_beas_ver).
    /// </summary>
    [Column("U_beas_ver")]
    [StringLength(20)]
    public string? Version { get; set; }
    
    /// <summary>
    /// Drawing number (U_znr).
    /// </summary>
    [Column("U_znr")]
    [StringLength(50)]
    public string? DrawingNumber { get; set; }
    
    /// <summary>
    /// User-defined field 1.
    /// </summary>
    [Column("UDF1")]
    [StringLength(100)]
    public string? UDF1 { get; set; }
    
    /// <summary>
    /// User-defined field 2.
    /// </summary>
    [Column("UDF2")]
    [StringLength(100)]
    public string? UDF2 { get; set; }
    
    /// <summary>
    /// User-defined field 3.
    /// </summary>
    [Column("UDF3")]
    [StringLength(100)]
    public string? UDF3 { get; set; }
    
    /// <summary>
    /// User-defined field 4.
    /// </summary>
    [Column("UDF4")]
    [StringLength(100)]
    public string? UDF4 { get; set; }
    
    /// <summary>
    /// User-defined field 5.
    /// </summary>
    [Column("UDF5")]
    [StringLength(100)]
    public string? UDF5 { get; set; }
    
    /// <summary>
    /// User-defined field 6.
    /// </summary>
    [Column("UDF6")]
    [StringLength(100)]
    public string? UDF6 { get; set; }
    
    /// <summary>
    /// User-defined field 7.
    /// </summary>
    [Column("UDF7")]
    [StringLength(100)]
    public string? UDF7 { get; set; }
    
    /// <summary>
    /// User-defined field 8.
    /// </summary>
    [Column("UDF8")]
    [StringLength(100)]
    public string? UDF8 { get; set; }
    
    /// <summary>
    /// User-defined field 9.
    /// </summary>
    [Column("UDF9")]
    [StringLength(100)]
    public string? UDF9 { get; set; }
    
    /// <summary>
    /// User-defined field 10.
    /// </summary>
    [Column("UDF10")]
    [StringLength(100)]
    public string? UDF10 { get; set; }
    
    /// <summary>
    /// User-defined field 11.
    /// </summary>
    [Column("UDF11")]
    [StringLength(100)]
    public string? UDF11 { get; set; }
    
    /// <summary>
    /// User-defined field 12.
    /// </summary>
    [Column("UDF12")]
    [StringLength(100)]
    public string? UDF12 { get; set; }
    
    /// <summary>
    /// User-defined field 13.
    /// </summary>
    [Column("UDF13")]
    [StringLength(100)]
    public string? UDF13 { get; set; }
    
    /// <summary>
    /// User-defined field 14.
    /// </summary>
    [Column("UDF14")]
    [StringLength(100)]
    public string? UDF14 { get; set; }
    
    /// <summary>
    /// User-defined field 15.
    /// </summary>
    [Column("UDF15")]
    [StringLength(100)]
    public string? UDF15 { get; set; }
    
    #region BaseDocumentReference properties
    // Base document reference properties for document row tracking
    
    /// <summary>
    /// Base document type (BaseType).
    /// E.g., 'Sales', 'Delivery', 'Invoice'.
    /// </summary>
    [Column("BaseType")]
    [StringLength(20)]
    public string? BaseType { get; set; }
    
    /// <summary>
    /// Base document entry (ID of the source document type).
    /// </summary>
    [Column("BASEDOCENTRY")]
    public int? BaseDocEntry { get; set; }
    
    /// <summary>
    /// Base document line number.
    /// </summary>
    [Column("BaseLine")]
    public int? BaseLine { get; set; }
    
    /// <summary>
    /// Base document number (DocNum from source document).
    /// </summary>
    [Column("BaseDocNum")]
    public int? BaseDocNum { get; set; }
    
    /// <summary>
    /// Second base line for multi-level base references.
    /// </summary>
    [Column("BASELINE2")]
    public int? BaseLine2 { get; set; }
    #endregion
    
    /// <summary>
    /// Total quantity in warehouse unit of measure (WarehouseUnit calculation).
    /// </summary>
    [Column("TOTALQUANTITY_WHUNIT")]
    [Precision(19, 6)]
    public decimal? TotalQuantityWarehouseUnit { get; set; }
    
    /// <summary>
    /// Creation timestamp (ERFTSTAMP).
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }
    
    /// <summary>
    /// User who created the record (ERFUSER).
    /// </summary>
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }
    
    /// <summary>
    /// Last modification timestamp (ANDTSTAMP).
    /// </summary>
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }
    
    /// <summary>
    /// User who last modified the record (ANDUSER).
    /// </summary>
    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}
