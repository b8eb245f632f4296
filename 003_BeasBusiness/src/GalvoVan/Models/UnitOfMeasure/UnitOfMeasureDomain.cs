/*
 * Holds a unit of measure as one object that combines fields from both tables: name and dimensions
 * from the OUOM row, texts, decimals and rounding settings from the BEAS_ME row. Validate checks
 * every rule against the column lengths and value ranges of those tables and reports all failures
 * at once.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.UnitOfMeasure;

internal class UnitOfMeasureDomain
{
    public required string UomCode { get; set; }
    public string? UomName { get; set; }
    public string? TextSingular { get; set; }
    public string? TextPlural { get; set; }
    public decimal? Decimals { get; set; }
    public int? MrpRoundingType { get; set; }
    public int? MrpRoundingDecimals { get; set; }
    public int? BomRoundingType { get; set; }
    public int? BomRoundingDecimals { get; set; }
    public decimal? Length1 { get; set; }
    public decimal? Width1 { get; set; }
    public decimal? Height1 { get; set; }
    public decimal? Volume { get; set; }
    public decimal? Weight1 { get; set; }

    /// <summary>
    /// These are the allowed rounding type codes. A value such as 4 or -2 is rejected for both MRP
    /// and BOM rounding.
    /// </summary>
    private static readonly int[] RoundingTypes = { -1, 0, 1, 2, 3 };

    /// <summary>
    /// Collects every failing rule and then throws one ValidationException whose message joins the
    /// texts with single spaces. For example, UomCode "" and Decimals 7 give "UoM code is required.
    /// Decimals must be between 0 and 6."
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();
        if (string.IsNullOrWhiteSpace(UomCode)) errors.Add("UoM code is required.");
        // The length limits of 20, 100 and 30 match the StringLength of the matching columns on
        // UnitOfMeasureSapDB and UnitOfMeasureBeasDB.
        if (UomCode != null && UomCode.Length > 20) errors.Add("UoM code must not exceed 20 characters.");
        if (UomName != null && UomName.Length > 100) errors.Add("UoM name must not exceed 100 characters.");
        if (TextSingular != null && TextSingular.Length > 30) errors.Add("Text (singular) must not exceed 30 characters.");
        if (TextPlural != null && TextPlural.Length > 30) errors.Add("Text (plural) must not exceed 30 characters.");
        // A null Decimals produces only the "required" message, because the range check below
        // skips null.
        if (Decimals == null) errors.Add("Decimals is required.");
        if (Decimals != null && (Decimals < 0 || Decimals > 6)) errors.Add("Decimals must be between 0 and 6.");
        if (MrpRoundingType != null && !RoundingTypes.Contains(MrpRoundingType.Value)) errors.Add("MRP rounding type is not valid.");
        if (BomRoundingType != null && !RoundingTypes.Contains(BomRoundingType.Value)) errors.Add("BOM rounding type is not valid.");
        if (MrpRoundingDecimals != null && MrpRoundingDecimals < 0) errors.Add("MRP rounding decimals must not be negative.");
        if (BomRoundingDecimals != null && BomRoundingDecimals < 0) errors.Add("BOM rounding decimals must not be negative.");
        // Zero passes. Any number of negative dimensions adds just this one message.
        if ((Length1 != null && Length1 < 0) || (Width1 != null && Width1 < 0) || (Height1 != null && Height1 < 0) || (Volume != null && Volume < 0) || (Weight1 != null && Weight1 < 0)) errors.Add("Length, width, height, volume and weight must not be negative.");
        if (errors.Count > 0) throw new ValidationException(string.Join(" ", errors));
    }
}
