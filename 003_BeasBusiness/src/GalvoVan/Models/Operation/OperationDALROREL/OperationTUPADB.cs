/*
 * Maps each resource sub-position row of an operation to an entity keyed by the operation code
 * together with a position number inside that operation. It links to a tool through ToolCode and
 * carries times, quantities, scheduling values, flags stored as nullable ints, creation and change
 * stamps, and fifteen user-defined text columns. Changes are audited under the name
 * OperationDALROREL in the MasterData category. Access follows the operation catalog permissions
 * instead of a permission resource of its own.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Tool;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Operation.OperationDALROREL;

/// <summary>
/// Database model for the AG_WKZ table (DALROREL - Tools, Raw materials, Semi-finished parts).
/// This table stores the resource sub-positions attached to an Arbeitsgang (operation),
/// covering both parallel and auxiliary resources (PRESE canbe='PA').
/// Identified by the composite key (AG_ID, WKZPOS_ID).
/// </summary>
[Auditable("OperationDALROREL", Category = "MasterData")]
[NoPermissionResource("Covered by 'operation-catalogs'")]
[Table("BEAS_AG_WKZ")]
[PrimaryKey(nameof(OperationCode), nameof(ToolPositionId))]
internal class OperationTUPADB
{
    // ========================================================================
    // PRIMARY KEY (Composite)
    // ========================================================================
    [Key]
    [Column("AG_ID", Order = 0)]
    [StringLength(20)]
    public required string OperationCode { get; set; }

    /// <summary>
    /// Second part of the composite key: a position number is unique only within its operation, so
    /// the same ToolPositionId can appear under many OperationCode values.
    /// </summary>
    [Key]
    [Column("WKZPOS_ID", Order = 1)]
    public required int ToolPositionId { get; set; }

    // ========================================================================
    // RESOURCE REFERENCE
    // ========================================================================

    /// <summary>
    /// Resource type: P=personnel, M=machine, T=tool, V=assembly, W=material.
    /// </summary>
    [Column("RESOURCENTYP")]
    [StringLength(1)]
    public string? ResourceType { get; set; }

    /// <summary>
    /// Sort position within the operation.
    /// </summary>
    [Column("POS_ID")]
    public int? SortPosition { get; set; }

    /// <summary>
    /// Active/inactive flag (AKTIV='1' or NULL means active).
    /// </summary>
    [Column("AKTIV")]
    public int? Active { get; set; }

    // ========================================================================
    // TOOL (PRESE.code)
    // ========================================================================
    [Column("WKZ_ID")]
    [StringLength(20)]
    public string? ToolCode { get; set; }

    /// <summary>
    /// Resolved through ToolCode, so a null ToolCode leaves Tool null. Being virtual, it can be
    /// lazy-loaded when EF Core proxies are enabled; otherwise it must be loaded with Include.
    /// </summary>
    [ForeignKey(nameof(ToolCode))]
    public virtual ToolDB? Tool { get; set; }

    // ========================================================================
    // RESOURCE (RESOURCE.MNO_ID)
    // ========================================================================
    public virtual ResourceDB? Resource { get; set; }

    // ========================================================================
    // TIME & QUANTITY FIELDS
    // ========================================================================

    /// <summary>
    /// Quantity of resources needed.
    /// </summary>
    [Column("MENGE")]
    public int? Quantity { get; set; }

    /// <summary>
    /// Setup time.
    /// </summary>
    [Column("TR")]
    [Precision(19, 6)]
    public decimal? SetupTime { get; set; }

    /// <summary>
    /// Process time.
    /// </summary>
    [Column("TE")]
    [Precision(19, 6)]
    public decimal? ProcessTime { get; set; }

    /// <summary>
    /// Quantity per.
    /// </summary>
    [Column("MENGE_JE")]
    [Precision(19, 6)]
    public decimal? QuantityPer { get; set; }

    /// <summary>
    /// Quantity time per.
    /// </summary>
    [Column("MENGE_ZEITJE")]
    public int? QuantityTimePer { get; set; }

    /// <summary>
    /// Additional info / scheduling calculated time (+ time unit).
    /// </summary>
    [Column("ZUSATZINFO")]
    [StringLength(255)]
    public string? AdditionalInfo { get; set; }

    /// <summary>
    /// Count.
    /// </summary>
    [Column("ANZAHL")]
    [Precision(19, 6)]
    public decimal? Count { get; set; }

    /// <summary>
    /// Yield factor.
    /// </summary>
    [Column("NUTZEN")]
    [Precision(19, 6)]
    public decimal? Yield { get; set; }

    // ========================================================================
    // ADDITIONAL OPERATION DATA
    // ========================================================================

    [Column("TIMETYPE_ID")]
    [StringLength(20)]
    public string? TimeTypeId { get; set; }

    /// <summary>
    /// Stored as a whole number, unlike the decimal setup and process times above, so fractional
    /// values cannot be kept.
    /// </summary>
    [Column("LIEGEZEIT")]
    public int? WaitTime { get; set; }

    /// <summary>
    /// An integer code paired by name with WaitTime; this model places no range on it.
    /// </summary>
    [Column("LIEGEZEIT_TYP")]
    public int? WaitTimeType { get; set; }

    /// <summary>
    /// Stored with precision 19 and six decimal places, like the other decimal columns of this
    /// table.
    /// </summary>
    [Column("ANTEIL")]
    [Precision(19, 6)]
    public decimal? Share { get; set; }

    [Column("ALTERNATIV")]
    public int? Alternative { get; set; }

    /// <summary>
    /// Free text of up to 20 characters, unlike ResourceType, which holds a single-letter code.
    /// </summary>
    [Column("AGTYP")]
    [StringLength(20)]
    public string? WorkGroupType { get; set; }

    /// <summary>
    /// A plain nullable integer with no navigation defined here, so this model links it to no other
    /// entity.
    /// </summary>
    [Column("OPTIMIZED_ID")]
    public int? OptimizedId { get; set; }

    // ========================================================================
    // METADATA
    // ========================================================================

    [Column("IgnoreOwnResourcePrice")]
    public int? IgnoreOwnResourcePrice { get; set; }

    /// <summary>
    /// Kept as a nullable int like the other flag columns; the position DTOs also keep it as int?,
    /// while Active appears there as the bool IsActive.
    /// </summary>
    [Column("ALLOW_MANUAL_CHANGE")]
    public int? AllowManualChange { get; set; }

    /// <summary>
    /// Creation and change stamps; the overwrite DTOs list all four as read-only fields.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>
    /// User names are limited to 25 characters, the same limit as ModifiedUser.
    /// </summary>
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }

    // ========================================================================
    // USER-DEFINED FIELDS
    // ========================================================================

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
    /// From UDF5 on, the limit drops from 100 to 50 characters, so text that fits UDF1 to UDF4 can
    /// be too long here.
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

    /// <summary>
    /// Last of the fifteen user-defined columns. The DTOs carry UDF1 to UDF15 as plain strings with
    /// no length attributes, so these attributes are the only place the limits appear.
    /// </summary>
    [Column("UDF15")]
    [StringLength(50)]
    public string? UDF15 { get; set; }
}
