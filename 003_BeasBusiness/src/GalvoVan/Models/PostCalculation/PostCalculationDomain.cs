/*
 * Callers copy the header values onto the settable properties and then call Validate. Validate
 * runs every check, appends each failure as a FieldError to one list in check order, and throws a
 * single FieldValidationException at the end. A caller therefore gets all bad fields at once, and
 * when nothing fails no exception is thrown. Null or empty values skip the code and length checks.
 */
using BeasBusiness.Others.Exceptions;

namespace BeasBusiness.Models.PostCalculation;

/// <summary>
/// Domain validation of a post-calculation header: coded values must be one of the
/// allowed codes, lengths must fit their columns, and every From/To range
/// (DocEntry and the date ranges) must not be reversed.
/// </summary>
internal class PostCalculationDomain
{
    /// <summary>
    /// These are the allowed code lists. Contains compares with ordinal case, so a lowercase "a" is
    /// rejected.
    /// </summary>
    private static readonly string[] CompletionFlags = { "A", "N", "J", "B" };
    private static readonly string[] CalculationModes = { "S", "A", "1", "D" };
    private static readonly string[] OneLevelCalcs = { "S", "V" };

    // 0 stands for "no entry".
    private static readonly int[] CloseDateAreas = { 0, 2, 3, 4, 5, 6, 99 };
    private static readonly string[] Valuations = { "B", "K", "E", "P", "D", "V" };

    public string?     Description      { get; set; }
    public string?     CalculationType  { get; set; }
    public string?     Info             { get; set; }

    public int?        DocEntryFrom     { get; set; }
    public int?        DocEntryTo       { get; set; }

    public string?     Project          { get; set; }
    public string?     ItemCodeFrom     { get; set; }
    public string?     ItemCodeTo       { get; set; }
    public string?     ItemGroup        { get; set; }
    public string?     ItemProperty     { get; set; }
    public string?     MaterialGroup    { get; set; }
    public string?     WorkOrderType    { get; set; }

    public string?     CompletionFlag   { get; set; }
    public DateTime?   CompletionDate   { get; set; }
    public DateTime?   CloseDateFrom    { get; set; }
    public DateTime?   CloseDateTo      { get; set; }
    public int?        CloseDateArea    { get; set; }
    public DateTime?   ChangeDateFrom   { get; set; }
    public DateTime?   ChangeDateTo     { get; set; }
    public bool        CheckOrder       { get; set; }

    public string?     FilterString     { get; set; }
    public string?     SchemaId         { get; set; }

    public DateTime?   ValuationFrom    { get; set; }
    public DateTime?   ValuationTo      { get; set; }
    public string?     Valuation        { get; set; }
    public string?     CalculationMode  { get; set; }
    public string?     OneLevelCalc     { get; set; }
    public string?     CostRate         { get; set; }
    public bool        MaterialPlan     { get; set; }

    /// <param name="valuationIsPriceList">
    /// True when the valuation names a price list instead of one of the fixed valuation codes.
    /// </param>
    public void Validate(bool valuationIsPriceList = false)
    {
        // Failures are collected rather than thrown one by one, so one call reports every field.
        var errors = new List<FieldError>();

        // Description is the only field that is trimmed before its length check. A 100-character
        // text with surrounding spaces still passes.
        if (string.IsNullOrWhiteSpace(Description))
            errors.Add(new FieldError(nameof(Description), FieldRule.Required));
        else
            AddIfTooLong(errors, nameof(Description), Description.Trim(), 100);

        AddIfTooLong(errors, nameof(Info),            Info,            100);
        AddIfTooLong(errors, nameof(CalculationType), CalculationType, 20);
        AddIfTooLong(errors, nameof(ItemCodeFrom),    ItemCodeFrom,    50);
        AddIfTooLong(errors, nameof(ItemCodeTo),      ItemCodeTo,      50);

        // The lifted comparison is false when either end is null, so an open-ended range is
        // accepted. For example, From 10 and To 5 gives a Range error on DocEntryFrom with Max 5.
        if (DocEntryFrom > DocEntryTo)
            errors.Add(new FieldError(nameof(DocEntryFrom), FieldRule.Range) { Max = DocEntryTo });

        AddIfReversed(errors, nameof(ValuationFrom), ValuationFrom, ValuationTo);
        AddIfReversed(errors, nameof(CloseDateFrom), CloseDateFrom, CloseDateTo);
        AddIfReversed(errors, nameof(ChangeDateFrom), ChangeDateFrom, ChangeDateTo);

        if (!string.IsNullOrEmpty(CompletionFlag) && !CompletionFlags.Contains(CompletionFlag))
            errors.Add(Invalid(nameof(CompletionFlag)));

        // This check is independent of the code check above, so B without a date adds only the
        // CompletionDate error.
        if (CompletionFlag == "B" && CompletionDate is null)
            errors.Add(new FieldError(nameof(CompletionDate), FieldRule.Required));

        // A value of 1 is rejected, while 0 and 99 are accepted. A null value skips the check.
        if (CloseDateArea is not null && Array.IndexOf(CloseDateAreas, CloseDateArea.Value) < 0)
            errors.Add(Invalid(nameof(CloseDateArea)));

        if (!string.IsNullOrEmpty(CalculationMode) && !CalculationModes.Contains(CalculationMode))
            errors.Add(Invalid(nameof(CalculationMode)));
        if (!string.IsNullOrEmpty(OneLevelCalc) && !OneLevelCalcs.Contains(OneLevelCalc))
            errors.Add(Invalid(nameof(OneLevelCalc)));
        // The else branch runs when Valuation is empty, is a fixed code, or is accepted as a price
        // list, so even price-list names are capped at two characters. An invalid code skips the
        // length check, which gives at most one error for this field.
        if (!string.IsNullOrEmpty(Valuation) && !Valuations.Contains(Valuation) && !valuationIsPriceList)
            errors.Add(Invalid(nameof(Valuation)));
        else
            AddIfTooLong(errors, nameof(Valuation), Valuation, 2);

        AddIfTooLong(errors, nameof(SchemaId),      SchemaId,      20);
        AddIfTooLong(errors, nameof(CostRate),      CostRate,      20);
        AddIfTooLong(errors, nameof(Project),       Project,       1024);
        AddIfTooLong(errors, nameof(ItemGroup),     ItemGroup,     1024);
        AddIfTooLong(errors, nameof(MaterialGroup), MaterialGroup, 1024);
        AddIfTooLong(errors, nameof(WorkOrderType), WorkOrderType, 1024);
        AddIfTooLong(errors, nameof(ItemProperty),  ItemProperty,  200);
        AddIfTooLong(errors, nameof(FilterString),  FilterString,  255);

        if (errors.Count > 0)
            throw new FieldValidationException(errors);
    }

    private static void AddIfTooLong(List<FieldError> errors, string field, string? value, int max)
    {
        // For a null value the length is null and the comparison is false, so null is never
        // reported as too long.
        if (value?.Length > max)
            errors.Add(new FieldError(field, FieldRule.MaxLength) { Max = max, ActualLength = value.Length });
    }

    private static void AddIfReversed(List<FieldError> errors, string fromField, DateTime? from, DateTime? to)
    {
        // Both ends must be set, and equal dates pass.
        if (from is not null && to is not null && from > to)
            errors.Add(Invalid(fromField));
    }

    /// <summary>
    /// Out-of-list codes and reversed date ranges share FieldRule.Range and carry no Max, unlike
    /// the DocEntry check.
    /// </summary>
    private static FieldError Invalid(string field) => new(field, FieldRule.Range);
}
