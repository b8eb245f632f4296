/*
 * Maps work order bill of material lines, the rows of BEAS_FTSTL, for Entity Framework Core. Each
 * line is identified by three integers and holds the item, quantities, storage location, display,
 * rounding and base-document links. Every decimal quantity is stored as decimal(19,6).
 * WorkOrderBomLineDto carries a subset of these fields to callers.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WorkOrder.WorkOrderBomLine;

/// <summary>
/// With the three-part key, several lines can share one DocEntry and LineNumber pair, and BomLineId
/// tells them apart.
/// </summary>
[NoPermissionResource("Covered by 'work-orders'")]
[Table("BEAS_FTSTL")]
[PrimaryKey(nameof(DocEntry), nameof(LineNumber), nameof(BomLineId))]
[Auditable("WorkOrderBomLine", Category = "WorkOrders")]
internal class WorkOrderBomLineDB
{
    [Key]
    [Column("BELNR_ID")]
    public int DocEntry { get; set; }

    [Key]
    [Column("BELPOS_ID")]
    public int LineNumber { get; set; }

    [Key]
    [Column("POS_ID")]
    public int BomLineId { get; set; }

    [Column("ART1_ID")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("PrjCode")]
    [StringLength(20)]
    public string? Project { get; set; }

    [Column("POS_TEXT")]
    [StringLength(200)]
    public string? PositionText { get; set; }

    [Column("SortId")]
    public int? SortId { get; set; }

    /// <summary>
    /// This is nullable, so a line need not carry an operation id.
    /// </summary>
    [Column("APLANPOS_ID")]
    public int? OperationId { get; set; }

    /// <summary>
    /// This is a non-nullable bool, so ABGKZ must read back as a boolean value, and new rows
    /// default to false.
    /// </summary>
    [Column("ABGKZ")]
    public bool Closed { get; set; }

    /// <summary>
    /// Precision 19 with scale 6 keeps six decimal places and up to 13 digits before the point, for
    /// example 1234567890123.123456.
    /// </summary>
    [Column("MENGE_LAGER")]
    [Precision(precision: 19, scale: 6)]
    public decimal? StockQuantity { get; set; }

    [Column("MENGE_VERBRAUCH")]
    [Precision(precision: 19, scale: 6)]
    public decimal? ConsumptionQuantity { get; set; }

    [Column("MENGE_JE")]
    [Precision(precision: 19, scale: 6)]
    public decimal? QuantityPer { get; set; }

    [Column("MENGE_VERSCHNITT_VE")]
    [Precision(precision: 19, scale: 6)]
    public decimal? WasteQuantity { get; set; }

    [Column("ME_UMR")]
    [Precision(precision: 19, scale: 6)]
    public decimal? UnitConversionFactor { get; set; }

    [Column("AUSSCHUSS")]
    [Precision(precision: 19, scale: 6)]
    public decimal? Scrap { get; set; }

    /// <summary>
    /// This is held as a nullable int rather than a bool, unlike Closed.
    /// </summary>
    [Column("DontBookScrap")]
    public int? DontBookScrap { get; set; }

    [Column("BookedQty")]
    [Precision(precision: 19, scale: 6)]
    public decimal? BookedQuantity { get; set; }

    /// <summary>
    /// The three dimensions use the same decimal precision as the quantities.
    /// </summary>
    [Column("ABM1")]
    [Precision(precision: 19, scale: 6)]
    public decimal? Dimension1 { get; set; }
    
    [Column("ABM2")]
    [Precision(precision: 19, scale: 6)]
    public decimal? Dimension2 { get; set; }
    
    [Column("ABM3")]
    [Precision(precision: 19, scale: 6)]
    public decimal? Dimension3 { get; set; }

    [Column("WhsCode")]
    [StringLength(20)]
    public string? WarehouseCode { get; set; }

    [Column("BINCODE")]
    [StringLength(20)]
    public string? BinCode { get; set; }

    [Column("COLORID")]
    public int? ColorId { get; set; }

    [Column("BITMAPNAME")]
    [StringLength(50)]
    public string? StatusIcon { get; set; }

    /// <summary>
    /// RoundType and RoundDecimals are nullable ints read as stored, and no rounding is applied
    /// here.
    /// </summary>
    [Column("ROUND_TYPE")]
    public int? RoundType { get; set; }
    
    [Column("ROUND_DEC")]
    public int? RoundDecimals { get; set; }

    [Column("U_beas_ver")]
    [StringLength(20)]
    public string? Version { get; set; }
    
    [Column("U_znr")]
    [StringLength(50)]
    public string? DrawingNumber { get; set; }
    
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
    
    /// <summary>
    /// BaseType, BaseDocEntry and BaseLine together point to a source document line, and all three
    /// are nullable.
    /// </summary>
    [Column("BaseType")]
    [StringLength(20)]
    public string? BaseType { get; set; }

    [Column("BASEDOCENTRY")]
    public int? BaseDocEntry { get; set; }

    [Column("BaseLine")]
    public int? BaseLine { get; set; }

    /// <summary>
    /// This is stored apart from StockQuantity, and nothing here derives it from the other
    /// quantities or from UnitConversionFactor.
    /// </summary>
    [Column("TOTALQUANTITY_WHUNIT")]
    [Precision(precision: 19, scale: 6)]
    public decimal? TotalQuantityWarehouseUnit { get; set; }
}
