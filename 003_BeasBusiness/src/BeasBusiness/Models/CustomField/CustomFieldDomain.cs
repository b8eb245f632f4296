/*
 * Describes one custom field and checks it in a single pass. Validate first applies the rules for
 * every field, then the rules for the chosen SourceKind. It then forces Editable to 0 where that
 * is required. Last, it throws one ValidationException with every collected message joined by
 * spaces. The Editable change is made before the throw, so a field that fails validation has still
 * had Editable changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace BeasBusiness.Models.CustomField;

// Domain-side representation of a custom-field definition. Carries the
// persisted field values plus the validation rules.
internal class CustomFieldDomain
{
    public const int LabelMaxLength = 200;
    public const int FormulaMaxLength = 500;

    /// <summary>
    /// Anchored pattern: "order_2" and "_x" match, but "2order" and "my-field" do not.
    /// </summary>
    private static readonly Regex IdentifierPattern =
        new("^[A-Za-z_][A-Za-z0-9_]*$", RegexOptions.Compiled);

    /// <summary>
    /// These string arrays are matched with ordinary case-sensitive string equality, so "related"
    /// or "sum" is rejected.
    /// </summary>
    private static readonly string[] ValidSourceKinds =
        ["OwnColumn", "Related", "Formula"];

    /// <summary>
    /// Checked only for Related fields, and only when Aggregation is non-blank, so a null
    /// Aggregation passes.
    /// </summary>
    private static readonly string[] ValidAggregations =
        ["First", "Count", "Sum", "Min", "Max", "Avg"];

    private static readonly string[] ValidDataTypes =
        ["text", "number", "decimal", "date", "datetime", "checkbox", "boolean"];

    public int FieldId { get; set; }
    public required string EntityName { get; set; }
    public required string FieldName { get; set; }
    public string? Label { get; set; }
    public required string SourceKind { get; set; }
    public string? SourceColumn { get; set; }
    public string? RelatedNav { get; set; }
    public string? Aggregation { get; set; }
    public string? Formula { get; set; }
    /// <summary>
    /// Plain ints rather than bools; Validate only tests VisibleInEditView and Editable against 0.
    /// </summary>
    public int Visible { get; set; }
    public int VisibleInEditView { get; set; }
    public int Editable { get; set; }
    public int? MaxLength { get; set; }
    /// <summary>
    /// Defaults to "text" so a field that never sets DataType still passes the DataType check.
    /// </summary>
    public string DataType { get; set; } = "text";

    // Enforces the per-kind required-columns contract and collects all
    // problems into a single ValidationException.
    public void Validate()
    {
        // Messages are collected rather than thrown one by one, so the caller sees every problem
        // at once.
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(EntityName)) errors.Add("EntityName is required.");
        // Blank and malformed names produce the same message.
        if (string.IsNullOrWhiteSpace(FieldName) || !IdentifierPattern.IsMatch(FieldName))
            errors.Add("FieldName must be a valid identifier (letters, digits, underscores; not starting with a digit).");
        // A whitespace-only Label counts as missing, and the length check runs only when the label
        // is present. A 201-character label gives "Label allows at most 200 characters; 201 were
        // entered."
        if (string.IsNullOrWhiteSpace(Label))
            errors.Add("Label is required.");
        else if (Label.Length > LabelMaxLength)
            errors.Add($"Label allows at most {LabelMaxLength} characters; {Label.Length} were entered.");
        // The Formula length limit applies to every SourceKind, not only to Formula fields.
        if (Formula is not null && Formula.Length > FormulaMaxLength)
            errors.Add($"Formula allows at most {FormulaMaxLength} characters; {Formula.Length} were entered.");
        if (!ValidSourceKinds.Contains(SourceKind))
            errors.Add($"SourceKind must be one of: {string.Join(", ", ValidSourceKinds)}.");
        if (!ValidDataTypes.Contains(DataType))
            errors.Add($"DataType must be one of: {string.Join(", ", ValidDataTypes)}.");

        // An unknown SourceKind matches no case, so it yields only the error added above.
        switch (SourceKind)
        {
            case "OwnColumn":
                if (string.IsNullOrWhiteSpace(SourceColumn))
                    errors.Add("SourceColumn is required for OwnColumn fields.");
                break;
            case "Related":
                if (string.IsNullOrWhiteSpace(RelatedNav))
                    errors.Add("RelatedNav (navigation property) is required for Related fields.");
                if (string.IsNullOrWhiteSpace(SourceColumn))
                    errors.Add("SourceColumn (column on the related entity) is required for Related fields.");
                if (!string.IsNullOrWhiteSpace(Aggregation) && !ValidAggregations.Contains(Aggregation))
                    errors.Add($"Aggregation must be one of: {string.Join(", ", ValidAggregations)}.");
                break;
            case "Formula":
                if (string.IsNullOrWhiteSpace(Formula))
                    errors.Add("Formula expression is required for Formula fields.");
                break;
        }

        // Only own-column fields can be editable.
        if (SourceKind != "OwnColumn")
            Editable = 0;

        // A field that is not shown in the edit view cannot be editable there.
        if (VisibleInEditView == 0)
            Editable = 0;

        // If no checks failed, the method returns normally with Editable possibly reset.
        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
