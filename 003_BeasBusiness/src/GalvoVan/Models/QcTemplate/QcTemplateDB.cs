using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.QcTemplate;

/// <summary>
/// QC template key — <c>BEAS_QS</c>: the measurement catalogue every other QC element references.
/// Reads and writes share one table; this master-data slice covers the key and its measurement class
/// (type, tool, rule).
/// </summary>
[PermissionResource(
    "qc-templates",
    Category = "Quality Control",
    Module = "Master Data")]
[Table("BEAS_QS")]
[PrimaryKey(nameof(Code))]
[Auditable("QcTemplate", Category = "QualityControl")]
internal class QcTemplateDB
{
    /// <summary>The table's primary key — the user-defined template code itself; <c>string(50)</c>.</summary>
    [Key]
    [Column("QS_ID")]
    [StringLength(50)]
    public required string Code { get; set; }

    /// <summary>Free text — nullable.</summary>
    [Column("BEZ")]
    public string? Description { get; set; }

    /// <summary>Bitmap shown beside the template, <c>string(100)</c> — nullable.</summary>
    [Column("BITMAP")]
    [StringLength(100)]
    public string? Bitmap { get; set; }

    /// <summary>Colour code rendered for the template — nullable.</summary>
    [Column("COLOR_ID")]
    public int? ColorId { get; set; }

    /// <summary>Reference into item groups — nullable.</summary>
    [Column("GROUP_ID")]
    [StringLength(20)]
    public string? GroupId { get; set; }

    /// <summary>One-character flag — nullable.</summary>
    [Column("RELEVANT")]
    [StringLength(1)]
    public string? Relevant { get; set; }

    /// <summary>Free text, <c>string(20)</c> — nullable.</summary>
    [Column("ME_ID")]
    [StringLength(20)]
    public string? MeId { get; set; }

    /// <summary>Print flag — nullable.</summary>
    [Column("DRUCKKZ")]
    [StringLength(1)]
    public string? PrintFlag { get; set; }

    /// <summary>Measurement type, <c>string(1)</c> — nullable.</summary>
    [Column("TYP")]
    [StringLength(1)]
    public string? Type { get; set; }

    /// <summary>Reference into tools — nullable.</summary>
    [Column("WKZ_ID")]
    [StringLength(20)]
    public string? ToolId { get; set; }

    /// <summary>Parameter of the measurement type — nullable.</summary>
    [Column("TYPVALUE")]
    [StringLength(50)]
    public string? TypeValue { get; set; }

    /// <summary>Reference into <c>BEAS_QS_RULE</c> — nullable.</summary>
    [Column("RuleId")]
    [StringLength(50)]
    public string? RuleId { get; set; }

    /// <summary>Integer flag — nullable.</summary>
    [Column("OnlyAllPoReceipt")]
    public int? OnlyAllPoReceipt { get; set; }

    /// <summary>Integer flag — nullable.</summary>
    [Column("OnlyAllMeasuredPosition")]
    public int? OnlyAllMeasuredPosition { get; set; }

    /// <summary>Integer flag — nullable.</summary>
    [Column("AllwaysAfterError")]
    public int? AllwaysAfterError { get; set; }

    /// <summary>Integer flag — nullable.</summary>
    [Column("ManualRelease")]
    public int? ManualRelease { get; set; }

    /// <summary>Reference into business partners, <c>string(50)</c> — nullable.</summary>
    [Column("CardCode")]
    [StringLength(50)]
    public string? CardCode { get; set; }

    /// <summary>Integer flag — nullable.</summary>
    [Column("ReleaseAutomatic")]
    public int? ReleaseAutomatic { get; set; }

    /// <summary>Free text — nullable.</summary>
    [Column("UDF1")]
    [StringLength(100)]
    public string? UDF1 { get; set; }

    /// <summary>Free text — nullable.</summary>
    [Column("UDF2")]
    [StringLength(100)]
    public string? UDF2 { get; set; }

    /// <summary>Free text — nullable.</summary>
    [Column("UDF3")]
    [StringLength(100)]
    public string? UDF3 { get; set; }

    /// <summary>Free text — nullable.</summary>
    [Column("UDF4")]
    [StringLength(100)]
    public string? UDF4 { get; set; }

    /// <summary>Script executed during measurement recording — nullable; null/empty means no script.</summary>
    [Column("SCRIPT")]
    public string? Script { get; set; }

    /// <summary>SQL for a list field — nullable.</summary>
    [Column("QCPickList")]
    [StringLength(255)]
    public string? QCPickList { get; set; }

    /// <summary>Audit trail — stamped server-side on create, never bound from a client value.</summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>Audit trail — stamped server-side on create, never bound from a client value.</summary>
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    /// <summary>Audit trail — stamped server-side on every write, never bound from a client value.</summary>
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>Audit trail — stamped server-side on every write, never bound from a client value.</summary>
    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}
