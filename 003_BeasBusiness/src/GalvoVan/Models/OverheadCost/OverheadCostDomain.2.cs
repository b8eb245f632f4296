/*
 * Holds the editable subset of an overhead rate row and checks it, while OverheadCostDto carries
 * the full set of columns, including key, prices and audit stamps, as a public type. Validate
 * collects every failed rule into a list instead of stopping at the first one. It then throws one
 * ValidationException whose message joins the errors with single spaces, for example "Designation
 * is required. Question is required." when both are blank. When no rule fails it simply returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
namespace BeasBusiness.Models.OverheadCost;
/// <summary>
/// Domain model for an overhead rate row in GMY013B.
/// </summary>
internal class OverheadCostDomain
{
    /// <summary>
    /// Required only when the object is created; Validate still rejects an empty or whitespace-only
    /// value.
    /// </summary>
    public required string SchemaId { get; set; }

    public short Type { get; set; }

    public string? Designation { get; set; }

    public string? Question { get; set; }

    public string? AccountMarginalCost { get; set; }

    public string? AccountFullCost { get; set; }

    public string? AccountManufacturing { get; set; }

    public string? AccountWip { get; set; }

    public string? UDF1 { get; set; }

    public string? UDF2 { get; set; }

    public string? UDF3 { get; set; }

    public string? UDF4 { get; set; }

    public string? TimeTypeIdOrGroup { get; set; }

    /// <summary>
    /// Checks required fields, the allowed type range and the maximum lengths expected by the database model.
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();

        // SchemaId is trimmed before its length is compared with 20, so surrounding spaces do not
        // count: "  AB  " is measured as 2. The other string fields are measured untrimmed.
        if (string.IsNullOrWhiteSpace(SchemaId))
            errors.Add("Calculation schema is required.");
        else if (SchemaId.Trim().Length > 20)
            errors.Add("Calculation schema must not exceed 20 characters.");

        // Accepts 2 or the closed range 200 to 299: 2 and 250 pass, while 150 and 300 fail.
        if (Type != 2 && (Type < 200 || Type > 299))
            errors.Add("Type must be 2 or between 200 and 299.");

        // Whitespace-only text counts as missing, and a missing value skips the length check
        // through the else branch, so each of these fields adds at most one message.
        if (string.IsNullOrWhiteSpace(Designation))
            errors.Add("Designation is required.");
        else if (Designation.Length > 255)
            errors.Add("Designation must not exceed 255 characters.");

        if (string.IsNullOrWhiteSpace(Question))
            errors.Add("Question is required.");
        else if (Question.Length > 255)
            errors.Add("Question must not exceed 255 characters.");

        // A null account gives a null length, and null > 15 is false, so empty fields pass. Any
        // one of the four being too long adds a single shared message that does not say which
        // field failed.
        if (AccountMarginalCost?.Length > 15 ||
            AccountFullCost?.Length > 15 ||
            AccountManufacturing?.Length > 15 ||
            AccountWip?.Length > 15)
        {
            errors.Add("Account fields must not exceed 15 characters.");
        }

        if (UDF1?.Length > 50 ||
            UDF2?.Length > 50 ||
            UDF3?.Length > 50 ||
            UDF4?.Length > 50)
        {
            errors.Add("User fields must not exceed 50 characters.");
        }

        // Only the length is checked here; null or empty is allowed.
        if (TimeTypeIdOrGroup?.Length > 20)
            errors.Add("Time type must not exceed 20 characters.");

        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}

/// <summary>
/// DTO for <see cref="OverheadCostDomain"/>.
/// </summary>
public class OverheadCostDto
{
    /// <summary>
    /// Unlike the domain model, the DTO carries the key, sort order and audit fields, and SchemaId
    /// is nullable here although the domain model requires it.
    /// </summary>
    public int BuchNrId { get; set; }

    public string? SchemaId { get; set; }

    public int? SortOrder { get; set; }

    public required string Designation { get; set; }

    public short Type { get; set; }

    public required string Question { get; set; }

    public decimal? Value { get; set; }

    public decimal? MarginalCostPercent { get; set; }

    public decimal? FullCostPercent { get; set; }

    public decimal? MarketCostPercent { get; set; }

    public decimal? MarginalCostValue { get; set; }

    public decimal? FullCostValue { get; set; }

    public decimal? MarginalCostPerPiece { get; set; }

    public decimal? FullCostPerPiece { get; set; }

    public decimal? MarketCostValue { get; set; }

    public int? PercentReference { get; set; }

    public int? PercentReferenceToFixed { get; set; }

    public int? PercentDiscountSurcharge { get; set; }

    public int? AccountDebit { get; set; }

    public string? AccountMarginalCost { get; set; }

    public string? AccountFullCost { get; set; }

    public string? AccountManufacturing { get; set; }

    public string? AccountWip { get; set; }

    public string? UDF1 { get; set; }

    public string? UDF2 { get; set; }

    public string? UDF3 { get; set; }

    public string? UDF4 { get; set; }

    public short? SumRange { get; set; }

    public short? Reference { get; set; }

    public string? TimeTypeIdOrGroup { get; set; }

    /// <summary>
    /// A bool here, whereas the entity stores this as a one-character string.
    /// CalculateInPrecalculation, CalculateInPostcalculation and VisibleTime are also bool here
    /// over string or integer columns.
    /// </summary>
    public bool PrecalculationDefault { get; set; }

    public string? Bitmap { get; set; }

    public int? Color { get; set; }

    public int? SaveAs { get; set; }

    public int? ScriptId { get; set; }

    public decimal? Price1 { get; set; }

    public decimal? Price2 { get; set; }

    public decimal? Price3 { get; set; }

    public decimal? Price4 { get; set; }

    public bool CalculateInPrecalculation { get; set; }

    public bool CalculateInPostcalculation { get; set; }

    public decimal? TimeTarget { get; set; }

    public decimal? TimeActual { get; set; }

    public string? SumPriceType { get; set; }

    public bool VisibleTime { get; set; }

    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
