using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.QcValuation;

/// <summary>
/// QC valuation key — <c>BEAS_QSVALUATION</c>: why a sample was accepted or blocked, with a
/// bitmap/colour shown beside it. Reads and writes share one table.
///
/// <para>The key is the valuation id itself (<c>VALUATIONID</c>): there is no auto-generated surrogate, the user names the key.</para>
/// </summary>
[PermissionResource(
    "qc-valuations",
    Category = "Quality Control",
    Module = "Master Data")]
[Table("BEAS_QSVALUATION")]
[PrimaryKey(nameof(ValuationId))]
[Auditable("QcValuation", Category = "QualityControl")]
internal class QcValuationDB
{
    /// <summary>The table's primary key — the user-defined valuation id itself; <c>string(20)</c>.</summary>
    [Key]
    [Column("ValuationId")]
    [StringLength(20)]
    public required string ValuationId { get; set; }

    /// <summary>Free text, <c>string(255)</c> — nullable.</summary>
    [Column("DESCRIPTION")]
    [StringLength(255)]
    public string? Description { get; set; }

    /// <summary>Reference into item groups, <c>string(20)</c> — nullable.</summary>
    [Column("GROUP_ID")]
    [StringLength(20)]
    public string? GroupId { get; set; }

    /// <summary>Bitmap selector shown beside the valuation, <c>string(50)</c> — nullable.</summary>
    [Column("BITMAP")]
    [StringLength(50)]
    public string? Bitmap { get; set; }

    /// <summary>Colour code rendered for the valuation — nullable.</summary>
    [Column("COLORID")]
    public int? ColorId { get; set; }

    /// <summary>Integer flag — nullable.</summary>
    [Column("InOrder")]
    public int? InOrder { get; set; }

    /// <summary>Integer flag — nullable.</summary>
    [Column("InMeasuring")]
    public int? InMeasuring { get; set; }

    /// <summary>Integer flag — nullable.</summary>
    [Column("InMeasuringPos")]
    public int? InMeasuringPos { get; set; }

    /// <summary>Validity window — datetime, nullable.</summary>
    [Column("FromDate")]
    public DateTime? FromDate { get; set; }

    /// <summary>Validity window — datetime, nullable.</summary>
    [Column("ToDate")]
    public DateTime? ToDate { get; set; }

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
