using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ProductionType;

/// <summary>
/// Read-only EF mapping of dbo.BEAS_FTTYP, the production-type table shared with the
/// Beas Client.
/// </summary>
[Table("BEAS_FTTYP")]
[PrimaryKey(nameof(Code))]
[PermissionResource("production-types", Category = "Master Data", Module = "Lookups", ReadOnly = true)]
[Auditable("ProductionType", Category = "MasterData")]
internal class ProductionTypeDB
{
    /// <summary>
    /// Shared constant, so callers that validate a code against it cannot drift from the FTTYP
    /// column length.
    /// </summary>
    internal const int CodeMaxLength = 20;

    /// <summary>
    /// Code is required and is the only key, so a new entity needs a non-null code before EF can
    /// track it.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Key]
    [Column("FTTYP")]
    [StringLength(CodeMaxLength)]
    public required string Code { get; set; }

    /// <summary>
    /// Description reads DESCRIPTION_ID and is required, so a row with a null in that column cannot
    /// supply a value for this non-nullable property.
    /// </summary>
    [Column("DESCRIPTION_ID")]
    [StringLength(100)]
    public required string Description { get; set; }

    /// <summary>
    /// The flag columns from here on are nullable ints, so null stays distinct from 0 and a
    /// consumer must choose how to treat it.
    /// </summary>
    [Column("TIMECALCULATE")]
    public int? TimeCalculate { get; set; }

    /// <summary>
    /// Locked is an int, not a bool, so values other than 0 and 1 pass through unchanged.
    /// </summary>
    [Column("SPERREN")]
    public int? Locked { get; set; }

    [Column("GEMEINKOSTEN")]
    public int? OverheadCosts { get; set; }

    [Column("WIPDIFF")]
    public int? WipDiff { get; set; }

    [Column("PLANNINGORDER")]
    public int? PlanningOrder { get; set; }

    [Column("BITMAPCLOSE")]
    [StringLength(50)]
    public string? BitmapClose { get; set; }

    [Column("BITMAPLOCK")]
    [StringLength(50)]
    public string? BitmapLock { get; set; }

    [Column("COLORNR")]
    public int? ColorNumber { get; set; }

    [Column("UNVISIBLE")]
    public int? Invisible { get; set; }

    [Column("EDITINWO")]
    public int? EditInWorkOrder { get; set; }

    [Column("PROJECTORDER")]
    public int? ProjectOrder { get; set; }

    /// <summary>
    /// Scrap valuation to use when posting in for production. Free-form two-character value
    /// owned by the client; this API passes it through untouched.
    /// </summary>
    [Column("FERT_BBEWERTUNG")]
    [StringLength(2)]
    public string? ProductionValuation { get; set; }

    /// <summary>
    /// Second scrap valuation. Same free-form/pass-through convention as
    /// ProductionValuation.
    /// </summary>
    [Column("FERT_BBEWERTUNG2")]
    [StringLength(2)]
    public string? ProductionValuation2 { get; set; }

    /// <summary>
    /// Price-source method for postings. Free-form/pass-through convention as
    /// ProductionValuation.
    /// </summary>
    [Column("MW_ZUBUCHEN_PRICE_E")]
    [StringLength(2)]
    public string? PostingPriceMethod { get; set; }

    /// <summary>
    /// The same nullable int flag convention as TimeCalculate.
    /// </summary>
    [Column("EXPANDALL")]
    public int? ExpandAll { get; set; }

    [Column("POSTIN_PRICE")]
    public int? PostInPrice { get; set; }

    [Column("POSTIN_BATCHMANUALLY")]
    public int? PostInBatchManually { get; set; }

    /// <summary>
    /// Production posting type ("fertigungs buchungs typ"), passed through as free text.
    /// </summary>
    [Column("FERT_BUCHUNG_TYP")]
    [StringLength(1)]
    public string? ProductionPostingType { get; set; }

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
    /// The same nullable int flag convention as TimeCalculate.
    /// </summary>
    [Column("CanCreateForLockedVersion")]
    public int? CanCreateForLockedVersion { get; set; }

    /// <summary>
    /// The ERF columns hold creation data and the AND columns hold the last change; both are
    /// nullable and nothing here sets them.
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
}
