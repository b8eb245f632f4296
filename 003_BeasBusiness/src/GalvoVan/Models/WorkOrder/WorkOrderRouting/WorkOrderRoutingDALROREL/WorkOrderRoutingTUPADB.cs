/*
 * Maps table BEAS_FTAPL_WKZ for Entity Framework Core, one row per combination of document, line,
 * position and tool-position numbers. Column, length and precision attributes fix the database
 * shape, and the Tool navigation joins through ToolCode. The two DTOs in this folder carry the
 * same data under matching property names. The parallel one uses ParallelPositionId in place of
 * ToolPositionId and has no tool-cost group, while the tool one adds those tool fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingResource;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Tool;

namespace BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;

/// <summary>
/// The PrimaryKey attribute fixes the composite key order as DocEntry, LineNumber, PosId,
/// ToolPositionId, so a lookup such as Find must pass its four values in this same order.
/// </summary>
[Table("BEAS_FTAPL_WKZ")]
[PrimaryKey(nameof(DocEntry), nameof(LineNumber), nameof(PosId), nameof(ToolPositionId))]
[Auditable("WorkOrderRoutingDALROREL", Category = "Production")]
[NoPermissionResource("Covered by 'work-orders'")]
class WorkOrderRoutingTUPADB
{
    /// <summary>
    /// Column Order only sets where each column sits when EF Core creates the table; the key order
    /// itself comes from the PrimaryKey attribute above.
    /// </summary>
    [Key]
    [Column("BELNR_ID", Order = 0)]
    public int DocEntry { get; set; }
    [Key]
    [Column("BELPOS_ID", Order = 1)]
    public int LineNumber { get; set; }
    [Key]
    [Column("POS_ID", Order = 2)]
    public int PosId { get; set; }
    [Key]
    [Column("WKZPOS_ID", Order = 3)]
    public int ToolPositionId { get; set; }

    // Ressourcen
    [Column("RESOURCENTYP")]
    [StringLength(1)]
    public string? ResourceType { get; set; }

    // Position
    [Column("POS2_ID")]
    public int? SortPosition { get; set; }
    /// <summary>
    /// This is stored as a nullable int, not a bool, so values coming from the DTOs' IsActive flag
    /// need converting, and null, 0 or any other number can appear here.
    /// </summary>
    [Column("AKTIV")]
    public int? Active { get; set; }

    // Material  
    [Column("WKZ_ID")]
    [StringLength(20)]
    public string? ToolCode { get; set; }
    /// <summary>
    /// ForeignKey names ToolCode as the key of this navigation, so the WKZ_ID value of up to 20
    /// characters joins to ToolDB's key, and a null ToolCode leaves Tool null.
    /// </summary>
    [ForeignKey("ToolCode")]
    public virtual ToolDB? Tool { get; set; }
    /// <summary>
    /// This navigation has no ForeignKey attribute, so how it joins depends on EF Core conventions
    /// or model configuration for ResourceDB.
    /// </summary>
    public virtual ResourceDB? Resource { get; set; }

    [Column("MENGE")]
    public int? Quantity { get; set; }

    /// <summary>
    /// Precision(19, 6) gives decimal(19,6), meaning six digits after the point and at most 13
    /// before. For example, 1234567890123.5 fits, while a 14-digit whole part overflows on save.
    /// </summary>
    [Column("TR")]
    [Precision(19, 6)]
    public decimal? SetupTime { get; set; }

    [Column("TE")]
    [Precision(19, 6)]
    public decimal? ProcessTime { get; set; }

    [Column("MENGE_JE")]
    [Precision(19, 6)]
    public decimal? QuantityPer { get; set; }

    [Column("MENGE_ZEITJE")]
    public int? QuantityTimePer { get; set; }

    [Column("ZUSATZINFO")]
    [StringLength(255)]
    public string? AdditionalInfo { get; set; }

    [Column("ANZAHL")]
    [Precision(19, 6)]
    public decimal? Count { get; set; }

    [Column("NUTZEN")]
    [Precision(19, 6)]
    public decimal? Yield { get; set; }

    [Column("TIMETYPE_ID")]
    [StringLength(20)]
    public string? TimeTypeId { get; set; }

    [Column("LIEGEZEIT")]
    public int? WaitTime { get; set; }

    [Column("LIEGEZEIT_TYP")]
    public int? WaitTimeType { get; set; }

    [Column("ANTEIL")]
    [Precision(19, 6)]
    public decimal? Share { get; set; }

    [Column("ALTERNATIV")]
    public int? Alternative { get; set; }

    [Column("AGTYP")]
    [StringLength(20)]
    public string? WorkGroupType { get; set; }

    [Column("OPTIMIZED_ID")]
    public int? OptimizedId { get; set; }

    [Column("IgnoreOwnResourcePrice")]
    public int? IgnoreOwnResourcePrice { get; set; }

    [Column("ALLOW_MANUAL_CHANGE")]
    public int? AllowManualChange { get; set; }

    [Column("MENGENAUSSCHUSS")]
    [Precision(19, 6)]
    public decimal? QuantityScrap { get; set; }

    // System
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
    /// UDF1 to UDF4 allow 100 characters and UDF5 to UDF15 allow 50, so the same text can fit one
    /// UDF slot and not another.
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
    [StringLength(50)]
    public string? UDF5 { get; set; }
    [Column("UDF6")]
    [StringLength(50)]
    public string? UDF6 { get; set; }
    [Column("UDF7")]
    [StringLength(50)]
    public string? UDF7 { get; set; }
    [Column("UDF8")]
    [StringLength(50)]
    public string? UDF8 { get; set; }
    [Column("UDF9")]
    [StringLength(50)]
    public string? UDF9 { get; set; }
    [Column("UDF10")]
    [StringLength(50)]
    public string? UDF10 { get; set; }
    [Column("UDF11")]
    [StringLength(50)]
    public string? UDF11 { get; set; }
    [Column("UDF12")]
    [StringLength(50)]
    public string? UDF12 { get; set; }
    [Column("UDF13")]
    [StringLength(50)]
    public string? UDF13 { get; set; }
    [Column("UDF14")]
    [StringLength(50)]
    public string? UDF14 { get; set; }
    [Column("UDF15")]
    [StringLength(50)]
    public string? UDF15 { get; set; }

    [Column("KAPAPLANUNG")]
    public int? CapacityPlanning { get; set; }   // Kapazitätsplanung

    [Column("APSVIEW")]
    public int? ApsView { get; set; }            // APS-Ansicht

    [Column("BEZ")]
    [StringLength(255)]
    public string? Description { get; set; }
    /// <summary>
    /// DrawingNumber, DeterminedTime, WTimeTypeId, KTimeTypeId and the tool-cost group below all
    /// appear in WorkOrderRoutingToolDto but not in WorkOrderRoutingParallelDto.
    /// </summary>
    [Column("ZNR")]
    [StringLength(50)]
    public string? DrawingNumber { get; set; }

    [Column("BESTIMMT_ZEIT")]
    public int? DeterminedTime { get; set; }

    [Column("WTIMETYPE_ID")]
    [StringLength(20)]
    public string? WTimeTypeId { get; set; }

    [Column("KTIMETYPE_ID")]
    [StringLength(20)]
    public string? KTimeTypeId { get; set; }

    // Werkzeugkosten
    [Column("KOSTENJE")]
    public int? CostPer { get; set; }

    [Column("KST")]
    [Precision(19, 6)]
    public decimal? CostCenter { get; set; }

    [Column("BETRIEBSDAUER")]
    [Precision(19, 6)]
    public decimal? OperatingDuration { get; set; }

    [Column("BETRIEBSZEIT")]
    [Precision(19, 6)]
    public decimal? OperatingTime { get; set; }

    [Column("INSTKST")]
    [Precision(19, 6)]
    public decimal? MaintenanceCost { get; set; }

    [Column("INSTKSTJE")]
    [Precision(19, 6)]
    public decimal? MaintenanceCostPer { get; set; }

    [Column("ZEITKSTGK")]
    [Precision(19, 6)]
    public decimal? TimeCostGk { get; set; }

    [Column("ZEITKSTVK")]
    [Precision(19, 6)]
    public decimal? TimeCostVk { get; set; }

    [Column("ZEITKSTZEITJE")]
    public int? TimeCostTimePer { get; set; }

    /// <summary>
    /// The value is a single character like ResourceType, and WorkOrderRoutingToolDto has no
    /// property of the same name.
    /// </summary>
    [Column("WKZTYP")]
    [StringLength(1)]
    public string? ToolType { get; set; }

    /// <summary>
    /// PosIdOriginal is carried by neither DTO in this folder.
    /// </summary>
    [Column("POS_ID_ORIGINAL")]
    public int? PosIdOriginal { get; set; }

    // Kalkulation / Rentabilität
    [Column("GRENZKOSTEN_MINUTE")]
    [Precision(19, 6)]
    public decimal? MarginalCostPerMinute { get; set; }   // Grenzkosten pro Minute

    [Column("VOLLKOSTEN_MINUTE")]
    [Precision(19, 6)]
    public decimal? FullCostPerMinute { get; set; }       // Vollkosten pro Minute

    [Column("TIMETYPE_GK_PZ")]
    [Precision(19, 6)]
    public decimal? TimeTypeGkPercent { get; set; }       // Rüstzeit Grenzkosten %

    [Column("TIMETYPE_VK_PZ")]
    [Precision(19, 6)]
    public decimal? TimeTypeVkPercent { get; set; }       // Rüstzeit Vollkosten %

    /// <summary>
    /// Besides the TIMETYPE percentage pair that both DTOs carry, the WTIMETYPE and KTIMETYPE pairs
    /// appear only in WorkOrderRoutingToolDto.
    /// </summary>
    [Column("WTIMETYPE_GK_PZ")]
    [Precision(19, 6)]
    public decimal? WTimeTypeGkPercent { get; set; }   // Stillstand Grenzkosten %

    [Column("WTIMETYPE_VK_PZ")]
    [Precision(19, 6)]
    public decimal? WTimeTypeVkPercent { get; set; }   // Stillstand Vollkosten %

    [Column("KTIMETYPE_GK_PZ")]
    [Precision(19, 6)]
    public decimal? KTimeTypeGkPercent { get; set; }   // Störung Grenzkosten %

    [Column("KTIMETYPE_VK_PZ")]
    [Precision(19, 6)]
    public decimal? KTimeTypeVkPercent { get; set; }   // Störung Vollkosten %

    // Ist-Mengen (BDE-Erfassung)
    [Column("QUANTITY_GOOD")]
    [Precision(19, 6)]
    public decimal? GoodQuantity { get; set; }            // Gutmenge [LE]

    /// <summary>
    /// Each actual quantity is stored twice, as a plain value and an _RU value, in separate
    /// decimal(19,6) columns that are independent of each other here.
    /// </summary>
    [Column("QUANTITY_GOOD_RU")]
    [Precision(19, 6)]
    public decimal? GoodQuantityRu { get; set; }          // Gutmenge [RU]

    [Column("QUANTITY_SCRAP")]
    [Precision(19, 6)]
    public decimal? ScrapQuantityActual { get; set; }     // Ausschussmenge [LE]

    [Column("QUANTITY_SCRAP_RU")]
    [Precision(19, 6)]
    public decimal? ScrapQuantityActualRu { get; set; }   // Ausschussmenge [RU]

    [Column("RECEIPT_COUNT")]
    public int? ReceiptCount { get; set; }                // Zugangsbuchungs-Anzahl

    // Ist-Zeiten (BDE-Erfassung)
    [Column("WORKTIME")]
    [Precision(19, 6)]
    public decimal? WorkTime { get; set; }                // Ist-Bearbeitungszeit [min]

    /// <summary>
    /// ZEITGRAD is a decimal(19,6) value, and StartTime and EndTime map to plain timestamp columns
    /// with no ordering between them enforced here.
    /// </summary>
    [Column("ZEITGRAD")]
    [Precision(19, 6)]
    public decimal? TimeGrade { get; set; }               // Verteilungswert

    [Column("ANFZEIT")]
    public DateTime? StartTime { get; set; }              // Start-Zeitstempel

    [Column("ENDZEIT")]
    public DateTime? EndTime { get; set; }                // End-Zeitstempel
}
