/*
 * Maps rows of the BEAS_APL_WKZ table to an internal EF Core entity that serves several kinds of
 * sub-operation rows, told apart by the WorkGroupType and ResourceType values. A row is identified
 * by a three-part key, and it can navigate to a ToolDB through ToolCode and to a ResourceDB. The
 * public Alternative, Parallel, Tool and Utility DTOs use its property names but add members of
 * their own, such as IsActive as a bool, and they leave out the key name ToolPositionId. Nothing
 * in this class converts between the entity and those DTOs.
 */
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Tool;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Item.ItemOperation.ItemOperationDALROREL;

/// <summary>
/// Unterverfahren (DALROREL) - Datenbank-Modell für BEAS_APL_WKZ
/// Wird verwendet für:
/// - Alternative Arbeitsplätze (AGTYP = 'A')
/// - Parallel-Arbeitsplätze (AGTYP = 'P')
/// - Werkzeuge (RESOURCENTYP = 'T')
/// </summary>
[Table("BEAS_APL_WKZ")]
[PrimaryKey(nameof(ItemCode), nameof(PositionId), nameof(ToolPositionId))]
internal class ItemOperationTUPADB
{
    /// <summary>
    /// Both the Column Order values and the [PrimaryKey] attribute list the key as ItemCode,
    /// PositionId, ToolPositionId. EF Core's Find expects key values in that order, so reordering
    /// either attribute changes how lookups must pass keys.
    /// </summary>
    [Key]
    [Column("ItemCode", Order = 0)]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    [Key]
    [Column("POS_ID", Order = 1)]
    public required int PositionId { get; set; }

    [Key]
    [Column("WKZPOS_ID", Order = 2)]
    public required int ToolPositionId { get; set; }

    #region APL Fields

    [Column("RESOURCENTYP")]
    [StringLength(1)]
    public string? ResourceType { get; set; }

    [Column("POS2_ID")]
    public int? SortPosition { get; set; }

    /// <summary>
    /// Stored as a nullable int, although the DTOs expose a bool IsActive. Any conversion has to
    /// decide how null and values other than 0 or 1 map.
    /// </summary>
    [Column("AKTIV")]
    public int? Active { get; set; }

    #endregion

    #region WKZ Fields

    [Column("WKZ_ID")]
    [StringLength(20)]
    public string? ToolCode { get; set; }

    /// <summary>
    /// ForeignKey binds the Tool navigation to ToolCode, so setting ToolCode and loading Tool refer
    /// to the same ToolDB row.
    /// </summary>
    [ForeignKey(nameof(ToolCode))]
    public virtual ToolDB? Tool { get; set; }

    /// <summary>
    /// Resource has no foreign-key attribute and no key property of its own in this class. EF Core
    /// conventions or model configuration decide how it is joined.
    /// </summary>
    public virtual ResourceDB? Resource { get; set; }

    [Column("MENGE")]
    public int? Quantity { get; set; }

    /// <summary>
    /// Precision(19, 6) makes the column decimal(19,6), which allows 13 digits before the point and
    /// 6 after it. A value such as 1.2345678 cannot keep its seventh decimal digit. The same limit
    /// applies to every decimal column here.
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

    #endregion

    #region Hilfsheft 1


    [Column("ALTERNATIV")]
    public int? Alternative { get; set; }

    /// <summary>
    /// AGTYP holds up to 20 characters, while ResourceType is limited to one. Code that selects
    /// rows by type must compare against the right column.
    /// </summary>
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

    #endregion

    #region Timestamps und UserData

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

    // UDF 1-15
    [Column("UDF1")]
    [StringLength(100)]
    public string? UDF1 { get; set; }
    /// <summary>
    /// The UDF columns differ in size: UDF1 to UDF4 allow 100 characters, and UDF5 to UDF15 allow
    /// 50.
    /// </summary>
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
    #endregion
}
