/*
 * Maps one row of table BEAS_PK_TYPEN for Entity Framework Core, with one property per column and
 * the column names, key and string lengths given by attributes. The string lengths match the
 * limits that OverheadCostDomain.Validate checks. Several one-character or integer columns appear
 * as bool on OverheadCostDto, so a change to a column's size or type has to be kept in step across
 * these three classes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
namespace BeasBusiness.Models.OverheadCost;
/// <summary>
/// GMY013B-specific overhead rate schema for <c>BEAS_PK_TYPEN</c>.
/// </summary>
[Table("BEAS_PK_TYPEN")]
[PrimaryKey(nameof(BuchNrId))]
[Auditable("OverheadCost", Category = "Calculation")]
[NoPermissionResource("Covered by 'calculation-schemas'")]
internal class OverheadCostDB
{
    /// <summary>
    /// BuchNrId is the only key column, named both by the PrimaryKey attribute on the class and by
    /// Key here.
    /// </summary>
    [Key][Column("BUCHNR_ID")] public int BuchNrId { get; set; }

    /// <summary>
    /// Non-nullable with the null! initializer: rows read from the database fill it, but a new
    /// instance stays null until the caller sets it. The 20-character limit matches the trimmed
    /// check in Validate.
    /// </summary>
    [Column("SCHEMA_ID")][StringLength(20)] public string SchemaId { get; set; } = null!;

    [Column("SORTIERUNG")] public int? SortOrder { get; set; }

    /// <summary>
    /// Designation and Question are required members, so every object initializer that creates this
    /// entity must set them, and Validate holds both to the same 255-character limit.
    /// </summary>
    [Column("BEZEICHNUNG")][StringLength(255)] public required string Designation { get; set; }

    /// <summary>
    /// Validate accepts only 2 or values from 200 to 299 for this column.
    /// </summary>
    [Column("ART")] public short Type { get; set; }

    [Column("FRAGE")][StringLength(255)] public required string Question { get; set; }

    [Column("WERT")] public decimal? Value { get; set; }

    [Column("GRENZKOSTEN_PZ")] public decimal? MarginalCostPercent { get; set; }

    [Column("VOLLKOSTEN_PZ")] public decimal? FullCostPercent { get; set; }

    [Column("MARKTKST_PZ")] public decimal? MarketCostPercent { get; set; }

    [Column("GRENZKOSTEN_WERT")] public decimal? MarginalCostValue { get; set; }

    [Column("VOLLKOSTEN_WERT")] public decimal? FullCostValue { get; set; }

    [Column("GRENZKOSTEN_STUECK")] public decimal? MarginalCostPerPiece { get; set; }

    [Column("VOLLKOSTEN_STUECK")] public decimal? FullCostPerPiece { get; set; }

    [Column("MARKTKST_WERT")] public decimal? MarketCostValue { get; set; }

    [Column("PROZENTBEZUG")] public int? PercentReference { get; set; }

    [Column("PROZENTBEZUGZUFIX")] public int? PercentReferenceToFixed { get; set; }

    [Column("PROZENTZUSKONTO")] public int? PercentDiscountSurcharge { get; set; }

    [Column("ACCOUNT_SOLL")] public int? AccountDebit { get; set; }

    /// <summary>
    /// The four account columns share one 15-character limit, which Validate checks together.
    /// </summary>
    [Column("ACCOUNT_GK")][StringLength(15)] public string? AccountMarginalCost { get; set; }

    [Column("ACCOUNT_VK")][StringLength(15)] public string? AccountFullCost { get; set; }

    [Column("ACCOUNT_F")][StringLength(15)] public string? AccountManufacturing { get; set; }

    [Column("ACCOUNT_WIP")][StringLength(15)] public string? AccountWip { get; set; }

    [Column("UDF1")][StringLength(50)] public string? UDF1 { get; set; }

    [Column("UDF2")][StringLength(50)] public string? UDF2 { get; set; }

    [Column("UDF3")][StringLength(50)] public string? UDF3 { get; set; }

    [Column("UDF4")][StringLength(50)] public string? UDF4 { get; set; }

    [Column("SUMMENBEREICH")] public short? SumRange { get; set; }

    [Column("BEZUG")] public short? Reference { get; set; }

    [Column("TIMETYPE_ID_OR_GROUP")][StringLength(20)] public string? TimeTypeIdOrGroup { get; set; }

    /// <summary>
    /// Stored as a one-character string while OverheadCostDto exposes it as a bool, so converting
    /// between them needs a rule for which character means true. VisibleTime below has the same
    /// split.
    /// </summary>
    [Column("PKVORGABE")][StringLength(1)] public string PrecalculationDefault { get; set; } = null!;

    [Column("BITMAP")][StringLength(150)] public string? Bitmap { get; set; }

    [Column("FARBE")] public int? Color { get; set; }

    [Column("SAVEAS")] public int? SaveAs { get; set; }

    [Column("SCRIPTID")] public int? ScriptId { get; set; }

    [Column("PREIS1")] public decimal? Price1 { get; set; }

    [Column("PREIS2")] public decimal? Price2 { get; set; }

    [Column("PREIS3")] public decimal? Price3 { get; set; }

    [Column("PREIS4")] public decimal? Price4 { get; set; }

    /// <summary>
    /// Integer columns here but bool on OverheadCostDto, so a conversion has to decide how null and
    /// each integer value map to true or false.
    /// </summary>
    [Column("CALC_PRECALC")] public int? CalculateInPrecalculation { get; set; }

    [Column("CALC_POSTCALC")] public int? CalculateInPostcalculation { get; set; }

    [Column("ZEIT_SOLL")] public decimal? TimeTarget { get; set; }

    [Column("ZEIT_IST")] public decimal? TimeActual { get; set; }

    [Column("SUMMENPREISTYP")][StringLength(1)] public string SumPriceType { get; set; } = null!;

    [Column("VISIBLE_TIME")][StringLength(1)] public string VisibleTime { get; set; } = null!;

    /// <summary>
    /// The creation and modification stamps and user names are all nullable, so a row may carry
    /// none of them, and user names are limited to 25 characters.
    /// </summary>
    [Column("ERFTSTAMP")] public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")][StringLength(25)] public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")] public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")][StringLength(25)] public string? ModifiedUser { get; set; }
}
