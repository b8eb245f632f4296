/*
 * Holds the editable fields of one overhead cost line, without key, Question or audit columns, and
 * enforces the rules that tie them together. ApplyRules changes the instance in place: it clears
 * or defaults fields that do not apply to the current Type and Reference, and it settles conflicts
 * between the full-cost account and the split accounts. Validate then collects every field error
 * and throws them together in a single FieldValidationException. Validate depends on that
 * normalisation: it compares SumPriceType case-sensitively, so a subtotal line sent with "h"
 * passes only after ApplyRules has upper-cased it.
 */
using BeasBusiness.Others.Exceptions;

namespace BeasBusiness.Models.OverheadCost;

internal class OverheadCostDomain
{
    /// <summary>
    /// The only Type value outside 200..299 that Validate accepts.
    /// </summary>
    public const short SurchargeType = 2;
    public const short SalesPriceType = 210;
    public const short SubtotalType = 202;
    public const short ScriptReference = 99;
    /// <summary>
    /// Holds SurchargeType, SubtotalType and SalesPriceType plus 205, 215, 220 and 225.
    /// </summary>
    public static readonly IReadOnlySet<short> DefaultToggleTypes = new HashSet<short>
    {
        2, 202, 205, 210, 215, 220, 225
    };
    /// <summary>
    /// Reference values for which ApplyRules keeps TimeTypeIdOrGroup on lines that are not sales
    /// price lines; CostElementGroupReferences plays the same role.
    /// </summary>
    public static readonly IReadOnlySet<short> CostElementReferences = new HashSet<short> { 50, 51 };
    public static readonly IReadOnlySet<short> CostElementGroupReferences = new HashSet<short> { 60, 61 };
    /// <summary>
    /// Every Reference value that Validate allows on a surcharge line, including ScriptReference.
    /// </summary>
    private static readonly HashSet<short> SurchargeReferences = new()
    {
        0, 1, 2, 3, 4, 6, 10, 11, 12, 50, 51, 60, 61, ScriptReference
    };
    /// <summary>
    /// A subset of SurchargeReferences; Validate accepts these only when they equal the stored
    /// reference.
    /// </summary>
    private static readonly HashSet<short> LegacyReferences = new() { 2, 10, 11, 12 };
    /// <summary>
    /// Membership is case-sensitive, so the values must be upper case.
    /// </summary>
    private static readonly HashSet<string> SumPriceTypes = new() { "H", "S", "N", "B" };
    /// <summary>
    /// Lower-case values; sales price lines are compared against them after trimming and
    /// lower-casing.
    /// </summary>
    private static readonly HashSet<string> SalesPriceBases = new() { "bvk", "bgk" };
    /// <summary>
    /// Validate rejects any SaveAs value outside this set, for example 5.
    /// </summary>
    private static readonly HashSet<int> SaveAsCodes = new()
    {
        0, 1, 2, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19
    };

    public required string SchemaId { get; set; }
    public int? SortOrder { get; set; }
    public string Designation { get; set; } = null!;
    public short Type { get; set; }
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
    /// <summary>-1 none, 0 independent of the fixed cost block, 1..8 line number.</summary>
    public short? SumRange { get; set; }
    public short? Reference { get; set; }
    public string? TimeTypeIdOrGroup { get; set; }
    public bool? PrecalculationDefault { get; set; }
    public string? Bitmap { get; set; }
    public int? Color { get; set; }
    public int? SaveAs { get; set; }
    public int? ScriptId { get; set; }
    public decimal? Price1 { get; set; }
    public decimal? Price2 { get; set; }
    public decimal? Price3 { get; set; }
    public decimal? Price4 { get; set; }
    public bool? CalculateInPrecalculation { get; set; }
    public bool? CalculateInPostcalculation { get; set; }
    public decimal? TimeTarget { get; set; }
    public decimal? TimeActual { get; set; }
    public string? SumPriceType { get; set; }
    public bool? VisibleTime { get; set; }

    /// <summary>
    /// The flags say whether the request carried the full-cost account or the split account fields.
    /// For example, Type 202 with Reference 7, SumPriceType " s " and ScriptId 4 leaves Reference
    /// 0, TimeTypeIdOrGroup null, ScriptId null and SumPriceType "S".
    /// </summary>
    public void ApplyRules(bool fullCostAccountSent, bool splitAccountSent)
    {
        // This runs first, because the later steps that clear ScriptId and TimeTypeIdOrGroup read
        // the Reference value forced here.
        if (Type != SurchargeType && Type != SalesPriceType)
            Reference = 0;
        // " BGK " becomes "bgk"; null, blank or any other text becomes "bvk".
        if (Type == SalesPriceType)
            TimeTypeIdOrGroup = TimeTypeIdOrGroup is not null &&
                SalesPriceBases.Contains(TimeTypeIdOrGroup.Trim().ToLowerInvariant())
                    ? TimeTypeIdOrGroup.Trim().ToLowerInvariant()
                    : "bvk";
        else if (!(Reference is short reference &&
                 (CostElementReferences.Contains(reference) || CostElementGroupReferences.Contains(reference))))
            TimeTypeIdOrGroup = null;
        // This also drops ScriptId on every line whose Reference was just forced to 0.
        if (Reference != ScriptReference)
            ScriptId = null;
        // Subtotal lines default to "H" when the value is blank.
        if (Type != SubtotalType)
            SumPriceType = null;
        else
            SumPriceType = string.IsNullOrWhiteSpace(SumPriceType)
                ? "H"
                : SumPriceType.Trim().ToUpperInvariant();

        // A non-blank FullCostAccount clears the split fields. A split request with
        // both split fields blank does not clear an existing FullCostAccount.
        if (fullCostAccountSent && !string.IsNullOrWhiteSpace(AccountFullCost))
        {
            AccountMarginalCost = null;
            AccountManufacturing = null;
        }
        else if (splitAccountSent &&
                 (!string.IsNullOrWhiteSpace(AccountMarginalCost) ||
                  !string.IsNullOrWhiteSpace(AccountManufacturing)))
            AccountFullCost = null;
        // Trimming happens only after the exclusivity decision above, which tests for blanks in
        // the same way: " 4000 " becomes "4000" and "  " becomes null.
        AccountMarginalCost = NullIfBlank(AccountMarginalCost);
        AccountFullCost = NullIfBlank(AccountFullCost);
        AccountManufacturing = NullIfBlank(AccountManufacturing);
        AccountWip = NullIfBlank(AccountWip);
    }

    /// <summary>
    /// Treats null, "" and whitespace as equal and ignores surrounding spaces, so " 4000" compared
    /// with "4000" counts as unchanged.
    /// </summary>
    public static bool AccountChanged(string? requested, string? stored) =>
        NullIfBlank(requested)?.Trim() != NullIfBlank(stored)?.Trim();

    /// <summary>
    /// The stored values describe the existing row; for a new line both stay null, so every legacy
    /// reference is rejected.
    /// </summary>
    public void Validate(short? storedType = null, short? storedReference = null)
    {
        // Legacy references are only accepted when the stored line already is a surcharge.
        if (storedType != SurchargeType)
            storedReference = null;
        var errors = new List<FieldError>();
        if (string.IsNullOrWhiteSpace(SchemaId)) errors.Add(new("SchemaId", FieldRule.Required));
        else if (SchemaId.Trim().Length > 20) errors.Add(MaxLength("SchemaId", SchemaId.Trim(), 20));
        // For example, 150 or 300 is rejected, while 2 and 205 pass.
        if (Type != SurchargeType && (Type < 200 || Type > 299)) errors.Add(Invalid("Type"));
        if (string.IsNullOrWhiteSpace(Designation)) errors.Add(new("Designation", FieldRule.Required));
        else if (Designation.Length > 255) errors.Add(MaxLength("Designation", Designation, 255));
        AddIfTooLong(errors, nameof(AccountMarginalCost), AccountMarginalCost, 15);
        AddIfTooLong(errors, nameof(AccountFullCost), AccountFullCost, 15);
        AddIfTooLong(errors, nameof(AccountManufacturing), AccountManufacturing, 15);
        AddIfTooLong(errors, nameof(AccountWip), AccountWip, 15);
        AddIfTooLong(errors, nameof(UDF1), UDF1, 50);
        AddIfTooLong(errors, nameof(UDF2), UDF2, 50);
        AddIfTooLong(errors, nameof(UDF3), UDF3, 50);
        AddIfTooLong(errors, nameof(UDF4), UDF4, 50);
        AddIfTooLong(errors, nameof(TimeTypeIdOrGroup), TimeTypeIdOrGroup, 20);
        AddIfTooLong(errors, nameof(Bitmap), Bitmap, 150);
        // Legacy references 2/10/11/12 are only kept when they are unchanged.
        if (Type == SurchargeType && Reference is short preset &&
            !SurchargeReferences.Contains(preset))
            errors.Add(Invalid("Reference"));
        // A stored surcharge with reference 10 may stay at 10 but cannot change to 11; a new line
        // sent with 10 fails.
        if (Type == SurchargeType && Reference is short legacy &&
            LegacyReferences.Contains(legacy) && legacy != storedReference)
            errors.Add(Invalid("Reference"));
        if (Type == SalesPriceType && Reference is short salesReference &&
            (salesReference < 0 || salesReference > 8))
            errors.Add(Range("Reference", 0, 8));
        // SumRange is range-checked only on surcharge lines; other types pass any value.
        if (Type == SurchargeType && SumRange is short s && (s < -1 || s > 8))
            errors.Add(Range("SumRange", -1, 8));
        if (PercentReference is int p && (p < 0 || p > 4)) errors.Add(Range("PercentReference", 0, 4));
        if (AccountDebit is int d && (d < 0 || d > 2)) errors.Add(Range(nameof(AccountDebit), 0, 2));
        if (SaveAs is int save && !SaveAsCodes.Contains(save)) errors.Add(Invalid(nameof(SaveAs)));
        if (SumPriceType is not null && !SumPriceTypes.Contains(SumPriceType))
            errors.Add(Invalid(nameof(SumPriceType)));
        // This does not conflict with ApplyRules, which clears ScriptId only when Reference is not
        // 99.
        if (Type == SurchargeType && Reference == ScriptReference && ScriptId is null)
            errors.Add(new("ScriptId", FieldRule.Required));
        // All collected errors are thrown together, so the caller sees every failing field at
        // once.
        if (errors.Count > 0) throw new FieldValidationException(errors);
    }

    private static void AddIfTooLong(List<FieldError> errors, string field, string? value, int max)
    {
        // With a null value the lifted comparison is false, so no error is added.
        if (value?.Length > max) errors.Add(MaxLength(field, value, max));
    }

    private static FieldError MaxLength(string field, string value, int max) =>
        new(field, FieldRule.MaxLength) { Max = max, ActualLength = value.Length };

    private static FieldError Range(string field, decimal min, decimal max) =>
        new(field, FieldRule.Range) { Min = min, Max = max };

    private static FieldError Invalid(string field) => new(field, FieldRule.Range);

    /// <summary>
    /// Returns the trimmed text, so a value that is not blank is also stripped of its surrounding
    /// spaces.
    /// </summary>
    private static string? NullIfBlank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
