/*
 * Maps the BEAS_AG_WKZ table to an EF Core entity with one row per OperationCode and
 * ToolPositionId pair. Each row carries resource type, sort and active markers, quantities and
 * times, wait time, share and alternative, work center, optimisation flags, creation and change
 * stamps, and fifteen UDF text columns. The row links to a ToolDB through ToolCode and carries a
 * ResourceDB navigation. It is marked auditable under OperationDALROREL in the MasterData category
 * and has no permission resource of its own. OperationToolDto mirrors these columns for callers.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Tool;

using System;

using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Operation.OperationDALROREL;

/// <summary>
/// [PrimaryKey] fixes the composite key as OperationCode, then ToolPositionId, so a row is found
/// only with both values, and one position number can repeat under different operation codes. The
/// Column Order values only set column placement when EF Core builds the table.
/// </summary>
[Table("BEAS_AG_WKZ")]
[PrimaryKey(nameof(OperationCode), nameof(ToolPositionId))]
[Auditable("OperationDALROREL", Category = "MasterData")]
[NoPermissionResource("Covered by 'operation-catalogs'")]
internal class OperationTUPADB
{
    // Composite Key
    [Key]
    [Column("AG_ID", Order = 0)]
    [StringLength(20)]
    public required string OperationCode { get; set; }

    [Key]
    [Column("WKZPOS_ID", Order = 1)]
    public required Int32 ToolPositionId { get; set; }

    // Classification
    [Column("RESOURCENTYP")]
    [StringLength(1)]
    public string? ResourceType { get; set; }

    [Column("POS_ID")]
    public Int32? SortPosition { get; set; }

    /// <summary>
    /// Stored as a nullable int while OperationToolDto exposes IsActive as bool, so mapping must
    /// choose how null and values other than 0 or 1 are read.
    /// </summary>
    [Column("AKTIV")]
    public Int32? Active { get; set; }

    // Tool
    [Column("WKZ_ID")]
    [StringLength(20)]
    public string? ToolCode { get; set; }
    /// <summary>
    /// [ForeignKey] on the navigation names ToolCode as its foreign key, so Tool resolves to the
    /// ToolDB whose key equals WKZ_ID; a null ToolCode leaves Tool null.
    /// </summary>
    [ForeignKey("ToolCode")]
    public virtual ToolDB? Tool { get; set; }

    /// <summary>
    /// This class has neither a [ForeignKey] attribute nor a foreign key property for this
    /// navigation, so EF Core takes the relationship from its conventions or from fluent
    /// configuration.
    /// </summary>
    public virtual ResourceDB? Resource { get; set; }

    // Quantities
    [Column("MENGE")]
    public Int32? Quantity { get; set; }

    /// <summary>
    /// Precision(19, 6) gives the decimal columns six places after the point, so digits past the
    /// sixth are not kept.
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
    public Int32? QuantityTimePer { get; set; }

    // Additional
    [Column("ZUSATZINFO")]
    [StringLength(255)]
    public string? AdditionalInfo { get; set; }

    [Column("ANZAHL")]
    [Precision(19, 6)]
    public decimal? Count { get; set; }

    [Column("NUTZEN")]
    [Precision(19, 6)]
    public decimal? Yield { get; set; }

    // Time Type
    [Column("TIMETYPE_ID")]
    [StringLength(20)]
    public string? TimeTypeId { get; set; }

    // Dwell Time
    [Column("LIEGEZEIT")]
    public Int32? WaitTime { get; set; }

    [Column("LIEGEZEIT_TYP")]
    public Int32? WaitTimeType { get; set; }

    // Utilization
    [Column("ANTEIL")]
    [Precision(19, 6)]
    public decimal? Share { get; set; }

    [Column("ALTERNATIV")]
    public Int32? Alternative { get; set; }

    // Work Center
    [Column("AGTYP")]
    [StringLength(20)]
    public string? WorkGroupType { get; set; }

    // Optimization
    [Column("OPTIMIZED_ID")]
    public Int32? OptimizedId { get; set; }

    [Column("IgnoreOwnResourcePrice")]
    public Int32? IgnoreOwnResourcePrice { get; set; }

    [Column("ALLOW_MANUAL_CHANGE")]
    public Int32? AllowManualChange { get; set; }

    // SAP Metadata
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

    // UDFs (15)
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

    /// <summary>
    /// UDF5 to UDF15 are capped at 50 characters, half the 100 allowed for UDF1 to UDF4.
    /// </summary>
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
}
