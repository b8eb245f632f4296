/*
 * Maps rows of the BEAS_FTAPL_WKZ table to an Entity Framework Core entity keyed by document
 * entry, line number, operation position and tool position. Each row holds a tool code with a
 * navigation to the matching ToolDB, a resource navigation, and times, quantities, costs and
 * percentages for the position. Column attributes bind each property to its database column name,
 * while Precision and StringLength fix decimal scale and text width. The class is internal, so
 * only code in the same assembly can use it directly.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Tool;

namespace BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;

/// <summary>
/// PrimaryKey declares the composite key in the order DocEntry, LineNumber, PosId, ToolPositionId.
/// The Key attributes and Column Order values below repeat that same order, so a change to the key
/// has to be made in both places to keep them consistent.
/// </summary>
[Table("BEAS_FTAPL_WKZ")]
[Auditable("WorkOrderRoutingDALROREL", Category = "Production")]
[NoPermissionResource("Covered by 'work-orders'")]
[PrimaryKey(nameof(DocEntry), nameof(LineNumber), nameof(PosId), nameof(ToolPositionId))]
internal class WorkOrderRoutingTUPADB
{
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

    /// <summary>
    /// StringLength(1) limits the resource type to a single character.
    /// </summary>
    [Column("RESOURCENTYP")]
    [StringLength(1)]
    public string? ResourceType { get; set; }
    [Column("POS2_ID")]
    public int? SortPosition { get; set; }
    /// <summary>
    /// Active is stored as a nullable int rather than a bool, so the column can hold null as well
    /// as any integer flag value.
    /// </summary>
    [Column("AKTIV")]
    public int? Active { get; set; }

    /// <summary>
    /// ToolCode is both a data column and the foreign key for Tool, so changing it changes which
    /// ToolDB row the Tool navigation loads.
    /// </summary>
    [Column("WKZ_ID")]
    [StringLength(20)]
    public string? ToolCode { get; set; }
    [ForeignKey(nameof(ToolCode))]
    public virtual ToolDB? Tool { get; set; }
    /// <summary>
    /// Resource has no ForeignKey attribute, so its relationship comes from EF Core conventions or
    /// fluent configuration rather than from this class. Virtual navigations allow lazy-loading
    /// proxies when those are enabled.
    /// </summary>
    public virtual ResourceDB? Resource { get; set; }

    [Column("MENGE")]
    public int? Quantity { get; set; }
    /// <summary>
    /// Precision(19, 6) maps to a decimal with thirteen digits before the point and six after. For
    /// example, 1.2345678 loses its seventh decimal when stored, and values of 10^13 or more do not
    /// fit.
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
    /// <summary>
    /// The column name is given in mixed case, unlike the upper-case names around it, and must
    /// match the table's spelling exactly.
    /// </summary>
    [Column("IgnoreOwnResourcePrice")]
    public int? IgnoreOwnResourcePrice { get; set; }
    [Column("ALLOW_MANUAL_CHANGE")]
    public int? AllowManualChange { get; set; }
    [Column("MENGENAUSSCHUSS")]
    [Precision(19, 6)]
    public decimal? QuantityScrap { get; set; }

    /// <summary>
    /// The created and modified stamps and users are plain nullable columns; this class does not
    /// fill them in.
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
    /// UDF1 to UDF4 allow 100 characters and UDF5 to UDF15 allow 50, so the limit depends on which
    /// slot a value goes into.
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
    public int? CapacityPlanning { get; set; }
    [Column("APSVIEW")]
    public int? ApsView { get; set; }
    [Column("BEZ")]
    [StringLength(255)]
    public string? Description { get; set; }
    [Column("ZNR")]
    [StringLength(50)]
    public string? DrawingNumber { get; set; }
    /// <summary>
    /// DeterminedTime, the W and K time-type ids, and the cost, operating and maintenance fields
    /// below are stored here but have no counterpart in the parallel-position DTO.
    /// </summary>
    [Column("BESTIMMT_ZEIT")]
    public int? DeterminedTime { get; set; }
    [Column("WTIMETYPE_ID")]
    [StringLength(20)]
    public string? WTimeTypeId { get; set; }
    [Column("KTIMETYPE_ID")]
    [StringLength(20)]
    public string? KTimeTypeId { get; set; }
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
    [Column("WKZTYP")]
    [StringLength(1)]
    public string? ToolType { get; set; }
    [Column("POS_ID_ORIGINAL")]
    public int? PosIdOriginal { get; set; }
    [Column("SCHEINBAUGRUPPE")]
    [StringLength(100)]
    public string? PhantomAssemblyGroup { get; set; }
    [Column("SCHEINBAUGRUPPE_POS")]
    public int? PhantomAssemblyGroupPosition { get; set; }
    [Column("GRENZKOSTEN_MINUTE")]
    [Precision(19, 6)]
    public decimal? MarginalCostPerMinute { get; set; }
    [Column("VOLLKOSTEN_MINUTE")]
    [Precision(19, 6)]
    public decimal? FullCostPerMinute { get; set; }
    [Column("TIMETYPE_GK_PZ")]
    [Precision(19, 6)]
    public decimal? TimeTypeGkPercent { get; set; }
    [Column("TIMETYPE_VK_PZ")]
    [Precision(19, 6)]
    public decimal? TimeTypeVkPercent { get; set; }
    [Column("WTIMETYPE_GK_PZ")]
    [Precision(19, 6)]
    public decimal? WTimeTypeGkPercent { get; set; }
    [Column("WTIMETYPE_VK_PZ")]
    [Precision(19, 6)]
    public decimal? WTimeTypeVkPercent { get; set; }
    [Column("KTIMETYPE_GK_PZ")]
    [Precision(19, 6)]
    public decimal? KTimeTypeGkPercent { get; set; }
    [Column("KTIMETYPE_VK_PZ")]
    [Precision(19, 6)]
    public decimal? KTimeTypeVkPercent { get; set; }
    /// <summary>
    /// These actual quantities keep the six-decimal scale, so fractional good and scrap counts are
    /// stored as given up to that precision.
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
    /// <summary>
    /// DateTime carries no time zone offset, so readers and writers of StartTime and EndTime must
    /// agree on whether the stored times are local or UTC.
    /// </summary>
    [Column("ANFZEIT")]
    public DateTime? StartTime { get; set; }
    [Column("ENDZEIT")]
    public DateTime? EndTime { get; set; }
}
