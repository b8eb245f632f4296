/*
 * Maps one row of the BEAS_PK_TYPEN table for Entity Framework Core, keyed by the integer
 * BuchNrId, and tags the entity as auditable under "OverheadCost" with no separate permission
 * resource. The string lengths declared here match the limits that OverheadCostDomain.Validate
 * checks, so a value that passes validation fits its column. Several columns are stored with
 * different types than the domain and DTO use: one-character strings or ints here become bool?
 * there. Question and the four creation and change columns exist only here and in OverheadCostDto.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.OverheadCost;

/// <summary>EF Core mapping of the BEAS_PK_TYPEN overhead/surcharge/script line table.</summary>
[Table("BEAS_PK_TYPEN")]
[PrimaryKey(nameof(BuchNrId))]
[Auditable("OverheadCost", Category = "Calculation")]
[NoPermissionResource("Covered by 'calculation-schemas'")]
internal class OverheadCostDB
{
    /// <summary>
    /// Single-column key taken from BUCHNR_ID; both [Key] and the class-level [PrimaryKey] name the
    /// same property.
    /// </summary>
    [Key]
    [Column("BUCHNR_ID")]
    public int BuchNrId { get; set; }

    /// <summary>
    /// Nullable here, but OverheadCostDomain requires it and Validate rejects blank values or
    /// values longer than 20 characters after trimming.
    /// </summary>
    [Column("SCHEMA_ID")]
    [StringLength(20)]
    public string? SchemaId { get; set; }

    [Column("SORTIERUNG")]
    public int? SortOrder { get; set; }

    /// <summary>
    /// Required in the entity; Validate also rejects blank text and values over 255 characters.
    /// </summary>
    [Column("BEZEICHNUNG")]
    [StringLength(255)]
    public required string Designation { get; set; }

    /// <summary>200..299 or 2 (surcharge).</summary>
    [Column("ART")]
    public short Type { get; set; }

    /// <summary>
    /// Required in the entity but absent from OverheadCostDomain, so the rules there neither set
    /// nor check it.
    /// </summary>
    [Column("FRAGE")]
    [StringLength(255)]
    public required string Question { get; set; }

    [Column("WERT")]
    public decimal? Value { get; set; }

    [Column("GRENZKOSTEN_PZ")]
    public decimal? MarginalCostPercent { get; set; }

    [Column("VOLLKOSTEN_PZ")]
    public decimal? FullCostPercent { get; set; }

    [Column("MARKTKST_PZ")]
    public decimal? MarketCostPercent { get; set; }

    [Column("GRENZKOSTEN_WERT")]
    public decimal? MarginalCostValue { get; set; }

    [Column("VOLLKOSTEN_WERT")]
    public decimal? FullCostValue { get; set; }

    [Column("GRENZKOSTEN_STUECK")]
    public decimal? MarginalCostPerPiece { get; set; }

    [Column("VOLLKOSTEN_STUECK")]
    public decimal? FullCostPerPiece { get; set; }

    [Column("MARKTKST_WERT")]
    public decimal? MarketCostValue { get; set; }

    [Column("PROZENTBEZUG")]
    public int? PercentReference { get; set; }

    [Column("PROZENTBEZUGZUFIX")]
    public int? PercentReferenceToFixed { get; set; }

    [Column("PROZENTZUSKONTO")]
    public int? PercentDiscountSurcharge { get; set; }

    [Column("ACCOUNT_SOLL")]
    public int? AccountDebit { get; set; }

    [Column("ACCOUNT_GK")]
    [StringLength(15)]
    public string? AccountMarginalCost { get; set; }

    [Column("ACCOUNT_VK")]
    [StringLength(15)]
    public string? AccountFullCost { get; set; }

    [Column("ACCOUNT_F")]
    [StringLength(15)]
    public string? AccountManufacturing { get; set; }

    [Column("ACCOUNT_WIP")]
    [StringLength(15)]
    public string? AccountWip { get; set; }

    [Column("UDF1")]
    [StringLength(50)]
    public string? UDF1 { get; set; }

    [Column("UDF2")]
    [StringLength(50)]
    public string? UDF2 { get; set; }

    [Column("UDF3")]
    [StringLength(50)]
    public string? UDF3 { get; set; }

    [Column("UDF4")]
    [StringLength(50)]
    public string? UDF4 { get; set; }

    /// <summary>
    /// Validate checks this only for surcharge lines (Type 2), where it must lie in -1..8.
    /// </summary>
    [Column("SUMMENBEREICH")]
    public short? SumRange { get; set; }

    /// <summary>
    /// Its meaning depends on ART: a surcharge reference code, a 0..8 value for sales price lines,
    /// and 0 for all other types once ApplyRules has run.
    /// </summary>
    [Column("BEZUG")]
    public short? Reference { get; set; }

    /// <summary>
    /// Holds "bvk" or "bgk" on sales price lines and is kept otherwise only for cost element
    /// references 50, 51, 60 and 61.
    /// </summary>
    [Column("TIMETYPE_ID_OR_GROUP")]
    [StringLength(20)]
    public string? TimeTypeIdOrGroup { get; set; }

    /// <summary>
    /// Stored as a one-character string, while OverheadCostDomain and OverheadCostDto carry it as
    /// bool?.
    /// </summary>
    [Column("PKVORGABE")]
    [StringLength(1)]
    public string? PrecalculationDefault { get; set; }

    [Column("BITMAP")]
    [StringLength(150)]
    public string? Bitmap { get; set; }

    [Column("FARBE")]
    public int? Color { get; set; }

    [Column("SAVEAS")]
    public int? SaveAs { get; set; }

    /// <summary>
    /// Only meaningful when Reference is 99; ApplyRules clears it for any other reference.
    /// </summary>
    [Column("SCRIPTID")]
    public int? ScriptId { get; set; }

    [Column("PREIS1")]
    public decimal? Price1 { get; set; }

    [Column("PREIS2")]
    public decimal? Price2 { get; set; }

    [Column("PREIS3")]
    public decimal? Price3 { get; set; }

    [Column("PREIS4")]
    public decimal? Price4 { get; set; }

    /// <summary>
    /// Stored as int, but carried as bool? in OverheadCostDomain and OverheadCostDto, as is
    /// CALC_POSTCALC.
    /// </summary>
    [Column("CALC_PRECALC")]
    public int? CalculateInPrecalculation { get; set; }

    [Column("CALC_POSTCALC")]
    public int? CalculateInPostcalculation { get; set; }

    [Column("ZEIT_SOLL")]
    public decimal? TimeTarget { get; set; }

    [Column("ZEIT_IST")]
    public decimal? TimeActual { get; set; }

    /// <summary>
    /// One character; after ApplyRules it is set only on subtotal lines (ART 202) and holds one of
    /// H, S, N or B.
    /// </summary>
    [Column("SUMMENPREISTYP")]
    [StringLength(1)]
    public string? SumPriceType { get; set; }

    /// <summary>
    /// One-character column carried as bool? in the domain and DTO.
    /// </summary>
    [Column("VISIBLE_TIME")]
    [StringLength(1)]
    public string? VisibleTime { get; set; }

    /// <summary>
    /// Creation and change stamps have no counterpart in OverheadCostDomain and travel only through
    /// OverheadCostDto.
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
