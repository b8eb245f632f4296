using BeasBusiness.Others.Exceptions;

namespace BeasBusiness.Models.QcReference;

/// <summary>
/// The sample-assignment rule write surface, range-checked at the model boundary.
/// <see cref="InspectionPlanId"/>, <see cref="ItemCode"/> and <see cref="Info"/> must not be blank;
/// bounded lengths come from the live schema.
/// </summary>
internal class QcReferenceDomain
{
    /// <summary>
    /// The document-type wildcard the rule stores: one blank space.
    /// </summary>
    public const string AllDocuments = " ";

    /// <summary>The accepted document-type codes.</summary>
    private static readonly HashSet<string> DocumentTypes =
        [AllDocuments, "W", "E", "R", "C", "T", "M", "X", "Y", "Z", "O", "P", "Q", "S", "A", "D", "U", "-"];

    /// <summary>The item the rule applies to — <c>string(50)</c>, required.</summary>
    public required string? ItemCode { get; set; }

    /// <summary>Document type — one of <see cref="DocumentTypes"/>; <c>AllDocuments</c> (= <c>" "</c>) for all document types.</summary>
    public required string Type { get; set; }

    /// <summary>The inspection plan assigned to the item — <c>string(50)</c>, required.</summary>
    public string? InspectionPlanId { get; set; }

    /// <summary>Free text, required.</summary>
    public string? Info { get; set; }

    /// <summary>Free text — nullable.</summary>
    public string? QcInfo { get; set; }

    /// <summary>Reference into evaluation rules — <c>string(50)</c>, nullable.</summary>
    public string? RuleId { get; set; }

    /// <summary>Reference into business partners, <c>string(20)</c> — nullable.</summary>
    public string? CardCode { get; set; }

    /// <summary>Reference into warehouses — <c>string(20)</c>, nullable.</summary>
    public string? WhsCode { get; set; }

    /// <summary>Free text, <c>string(20)</c>, nullable.</summary>
    public string? Version { get; set; }

    /// <summary>Nullable; must not exceed <see cref="QuantityTo"/>.</summary>
    public decimal? QuantityFrom { get; set; }

    /// <summary>Nullable.</summary>
    public decimal? QuantityTo { get; set; }

    /// <summary>Nullable.</summary>
    public DateTime? DateFrom { get; set; }

    /// <summary>Nullable; must not precede <see cref="DateFrom"/>.</summary>
    public DateTime? DateTo { get; set; }

    /// <summary>Free text, <c>string(50)</c> — nullable.</summary>
    public string? Bitmap { get; set; }

    /// <summary>Nullable.</summary>
    public int? ColorId { get; set; }

    /// <summary>Free text, <c>string(30)</c>, nullable.</summary>
    public string? UDF1 { get; set; }

    /// <summary>Free text, <c>string(30)</c>, nullable.</summary>
    public string? UDF2 { get; set; }

    /// <summary>Free text, <c>string(30)</c>, nullable.</summary>
    public string? UDF3 { get; set; }

    /// <summary>Free text, <c>string(30)</c>, nullable.</summary>
    public string? UDF4 { get; set; }

    /// <summary>
    /// Field errors are gathered first and thrown together; the range checks run only once every
    /// field passes, and each throws its own refusal at the first failure.
    /// </summary>
    public void Validate()
    {
        List<FieldError> errors = [];
        // Missing and too-long are separate checks, so one over-long value adds only the length
        // error while a whitespace value adds only the required error.
        AddIfMissing(errors, "ItemCode", ItemCode);
        AddIfTooLong(errors, "ItemCode", ItemCode, 50);
        // Type must be exactly one listed code; the wildcard is a single space, so an empty
        // string, a null or a lowercase letter is a range error.
        if (!DocumentTypes.Contains(Type))
            errors.Add(new FieldError("Type", FieldRule.Range));
        AddIfMissing(errors, "InspectionPlanId", InspectionPlanId);
        AddIfTooLong(errors, "InspectionPlanId", InspectionPlanId, 50);
        // Info is required but has no length limit here.
        AddIfMissing(errors, "Info", Info);
        AddIfTooLong(errors, "RuleId", RuleId, 50);
        AddIfTooLong(errors, "CardCode", CardCode, 20);
        AddIfTooLong(errors, "WhsCode", WhsCode, 20);
        AddIfTooLong(errors, "Version", Version, 20);
        AddIfTooLong(errors, "Bitmap", Bitmap, 50);
        AddIfTooLong(errors, "UDF1", UDF1, 30);
        AddIfTooLong(errors, "UDF2", UDF2, 30);
        AddIfTooLong(errors, "UDF3", UDF3, 30);
        AddIfTooLong(errors, "UDF4", UDF4, 30);
        if (errors.Count > 0)
            throw new FieldValidationException(errors);

        // Equal bounds pass; with either bound null the range is open on that side. For example 10
        // to 5 is refused, 5 to 5 is accepted.
        if (QuantityFrom is not null && QuantityTo is not null && QuantityFrom.Value > QuantityTo.Value)
            throw QcReferenceRefusals.QuantityToBelowQuantityFrom();
        // Compares full date-time values, so the same day with a later time in DateFrom than in
        // DateTo is refused.
        if (DateFrom is not null && DateTo is not null && DateFrom.Value > DateTo.Value)
            throw QcReferenceRefusals.ValidToBeforeValidFrom();
    }

    private static void AddIfMissing(List<FieldError> errors, string field, string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            errors.Add(new FieldError(field, FieldRule.Required));
    }

    private static void AddIfTooLong(List<FieldError> errors, string field, string? value, int max)
    {
        // A null value compares as false and adds nothing; ActualLength records the real length,
        // e.g. 35 characters against a limit of 30.
        if (value?.Length > max)
            errors.Add(new FieldError(field, FieldRule.MaxLength) { Max = max, ActualLength = value.Length });
    }
}
