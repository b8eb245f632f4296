using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;

/// <summary>
/// The composite key is ItemCode, POS_ID and WKZPOS_ID, in the Column Order given. A second row
/// with the same three values is a duplicate key. Changes are audited under "ItemRoutingDALROREL", and
/// the permission check falls to 'routing-headers'. StringLength limits on this entity (ItemCode
/// 50, UDF1-4 100, UDF5-15 50, users 25) are stricter than anything the DTOs check.
/// </summary>
[Table("BEAS_APL_WKZ")]
[PrimaryKey(nameof(ItemCode), nameof(PositionId), nameof(ToolPositionId))]
[Auditable("ItemRoutingDALROREL", Category = "Inventory")]
[NoPermissionResource("Covered by 'routing-headers'")]
internal class ItemRoutingTUPADB
{
    /// <summary>
    /// Unique identifier of the item.
    /// </summary>
    [Key]
    [Column("ItemCode", Order = 0)]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    /// <summary>
    /// ID of the work plan operation (parent).
    /// </summary>
    [Key]
    [Column("POS_ID", Order = 1)]
    public required int PositionId { get; set; }

    /// <summary>
    /// ID of the tool/operation.
    /// </summary>
    [Key]
    [Column("WKZPOS_ID", Order = 2)]
    public required int ToolPositionId { get; set; }

    /// <summary>
    /// Specifies the operation type. Can be set to T (Special Time Unit).
    /// </summary>
    [Column("RESOURCENTYP")]
    [StringLength(1)]
    public string? ResourceType { get; set; }

    /// <summary>
    /// Indication from which point the equipment times exist (Order of processing).
    /// </summary>
    [Column("POS2_ID")]
    public int? SortPosition { get; set; }

    /// <summary>
    /// Indicates if the tool position should be processed.
    /// </summary>
    [Column("AKTIV")]
    public int? Active { get; set; }

    /// <summary>
    /// Unique identifier for the operation (special time unit).
    /// </summary>
    [Column("WKZ_ID")]
    [StringLength(20)]
    public string? ToolCode { get; set; }
    
    /// <summary>
    /// Foreign key to Tool
    /// </summary>
    [ForeignKey(nameof(ToolCode))]
    public virtual Tool.ToolDB? Tool { get; set; }
    
    /// <summary>
    /// Foreign key to Resource
    /// </summary>
    public virtual Resource.ResourceDB? Resource { get; set; }

    /// <summary>
    /// Setup quantity.
    /// </summary>
    [Column("MENGE")]
    public int? Quantity { get; set; }

    /// <summary>
    /// Setup time for a setup quantity entry.
    /// </summary>
    [Column("TR")]
    [Precision(19, 6)]
    public decimal? SetupTime { get; set; }

    /// <summary>
    /// Process time for the order quantity.
    /// </summary>
    [Column("TE")]
    [Precision(19, 6)]
    public decimal? ProcessTime { get; set; }

    /// <summary>
    /// Quantity in time.
    /// </summary>
    [Column("MENGE_JE")]
    [Precision(19, 6)]
    public decimal? QuantityPer { get; set; }

    /// <summary>
    /// Unit time for the value in the column qty/time unit.
    /// </summary>
    [Column("MENGE_ZEITJE")]
    public int? QuantityTimePer { get; set; }

    /// <summary>
    /// Notes regarding the work schedule item.
    /// </summary>
    [Column("ZUSATZINFO")]
    [StringLength(255)]
    public string? AdditionalInfo { get; set; }

    /// <summary>
    /// Number of production resources required for complete processing of the operation.
    /// </summary>
    [Column("ANZAHL")]
    [Precision(19, 6)]
    public decimal? Count { get; set; }

    /// <summary>
    /// For a piece count recording, this value determines the number of pieces per batch.
    /// </summary>
    [Column("NUTZEN")]
    [Precision(19, 6)]
    public decimal? Yield { get; set; }

    /// <summary>
    /// Time type - Foreign key
    /// </summary>
    [Column("TIMETYPE_ID")]
    [StringLength(20)]
    public string? TimeTypeId { get; set; }

    /// <summary>
    /// Let the machine wait after processing the TXT operation.
    /// </summary>
    [Column("LIEGEZEIT")]
    public int? WaitTime { get; set; }

    /// <summary>
    /// Time unit type for wait time.
    /// </summary>
    [Column("LIEGEZEIT_TYP")]
    public int? WaitTimeType { get; set; }

    /// <summary>
    /// Specifies the part of an order quantity for which an operation has to be carried out.
    /// </summary>
    [Column("ANTEIL")]
    [Precision(19, 6)]
    public decimal? Share { get; set; }

    /// <summary>
    /// Specifies whether multi-machines are used or not.
    /// </summary>
    [Column("ALTERNATIV")]
    public int? Alternative { get; set; }

    /// <summary>
    /// Working group employee type.
    /// </summary>
    [Column("AGTYP")]
    [StringLength(20)]
    public string? WorkGroupType { get; set; }

    /// <summary>
    /// If an operation is optimized, this item shows the TXT Operation ID.
    /// </summary>
    [Column("OPTIMIZED_ID")]
    public int? OptimizedId { get; set; }

    /// <summary>
    /// Ignore the own price of the resource and prefer the operation price.
    /// </summary>
    [Column("IgnoreOwnResourcePrice")]
    public int? IgnoreOwnResourcePrice { get; set; }

    /// <summary>
    /// Check if labour time relation can be updated manually or not.
    /// </summary>
    [Column("ALLOW_MANUAL_CHANGE")]
    public int? AllowManualChange { get; set; }

    /// <summary>
    /// Allowed scrap quantity percentage.
    /// </summary>
    [Column("MENGENAUSSCHUSS")]
    [Precision(19, 6)]
    public decimal? QuantityScrap { get; set; }

    /// <summary>
    /// Creation date and time.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>
    /// Person who created the master data record.
    /// </summary>
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    /// <summary>
    /// Changed date and time.
    /// </summary>
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>
    /// Person who last edited the master data record.
    /// </summary>
    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }

    #region UDF Fields

    /// <summary>
    /// User defined field 1.
    /// </summary>
    [Column("UDF1")]
    [StringLength(100)]
    public string? UDF1 { get; set; }

    /// <summary>
    /// User defined field 2.
    /// </summary>
    [Column("UDF2")]
    [StringLength(100)]
    public string? UDF2 { get; set; }

    /// <summary>
    /// User defined field 3.
    /// </summary>
    [Column("UDF3")]
    [StringLength(100)]
    public string? UDF3 { get; set; }

    /// <summary>
    /// User defined field 4.
    /// </summary>
    [Column("UDF4")]
    [StringLength(100)]
    public string? UDF4 { get; set; }

    /// <summary>
    /// User defined field 5.
    /// </summary>
    [Column("UDF5")]
    [StringLength(50)]
    public string? UDF5 { get; set; }

    /// <summary>
    /// User defined field 6.
    /// </summary>
    [Column("UDF6")]
    [StringLength(50)]
    public string? UDF6 { get; set; }

    /// <summary>
    /// User defined field 7.
    /// </summary>
    [Column("UDF7")]
    [StringLength(50)]
    public string? UDF7 { get; set; }

    /// <summary>
    /// User defined field 8.
    /// </summary>
    [Column("UDF8")]
    [StringLength(50)]
    public string? UDF8 { get; set; }

    /// <summary>
    /// User defined field 9.
    /// </summary>
    [Column("UDF9")]
    [StringLength(50)]
    public string? UDF9 { get; set; }

    /// <summary>
    /// User defined field 10.
    /// </summary>
    [Column("UDF10")]
    [StringLength(50)]
    public string? UDF10 { get; set; }

    /// <summary>
    /// User defined field 11.
    /// </summary>
    [Column("UDF11")]
    [StringLength(50)]
    public string? UDF11 { get; set; }

    /// <summary>
    /// User defined field 12.
    /// </summary>
    [Column("UDF12")]
    [StringLength(50)]
    public string? UDF12 { get; set; }

    /// <summary>
    /// User defined field 13.
    /// </summary>
    [Column("UDF13")]
    [StringLength(50)]
    public string? UDF13 { get; set; }

    /// <summary>
    /// User defined field 14.
    /// </summary>
    [Column("UDF14")]
    [StringLength(50)]
    public string? UDF14 { get; set; }

    /// <summary>
    /// User defined field 15.
    /// </summary>
    [Column("UDF15")]
    [StringLength(50)]
    public string? UDF15 { get; set; }

    #endregion
}
