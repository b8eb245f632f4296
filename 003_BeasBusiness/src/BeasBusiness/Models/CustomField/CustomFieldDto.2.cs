using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.CustomField;

/// <summary>
/// FieldId is identity-generated; EntityName and FieldName identify the column a user defined for a
/// grid.
/// </summary>
[Table("BEASWEB_CUSTOM_FIELD")]
[NotAuditable("Custom-field catalog metadata (display labels, column definitions)")]
            [PermissionResource("grid-custom-fields", Category = "Admin", Module = "Personalization", Description = "Configure custom grid columns (own-column, related, formula)")]
internal class CustomFieldDB
{
    [Key]
    [Column("FIELDID")]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int FieldId { get; set; }

    [Column("ENTITYNAME")]
    [StringLength(50)]
    public required string EntityName { get; set; }

    [Column("FIELDNAME")]
    [StringLength(50)]
    public required string FieldName { get; set; }

    [Column("LABEL")]
    [StringLength(200)]
    public string? Label { get; set; }

    [Column("SOURCEKIND")]
    [StringLength(20)]
    public required string SourceKind { get; set; }

    [Column("SOURCECOLUMN")]
    [StringLength(100)]
    public string? SourceColumn { get; set; }

    [Column("RELATEDNAV")]
    [StringLength(100)]
    public string? RelatedNav { get; set; }

    [Column("AGGREGATION")]
    [StringLength(20)]
    public string? Aggregation { get; set; }

    [Column("FORMULA")]
    [StringLength(500)]
    public string? Formula { get; set; }

    [Column("DATATYPE")]
    [StringLength(20)]
    public string DataType { get; set; } = "text";

    /// <summary>
    /// Visible, VisibleInEditView and Editable are stored as 0 or 1 integers, not booleans.
    /// </summary>
    [Column("VISIBLE")]
    public int Visible { get; set; }

    [Column("VISIBLEEDIT")]
    public int VisibleInEditView { get; set; }

    [Column("EDITABLE")]
    public int Editable { get; set; }

    [Column("MAXLENGTH")]
    public int? MaxLength { get; set; }
}

/// <summary>
/// Runtime mirror of <see cref="CustomFieldDB"/>, carrying validation rules.
/// </summary>
internal class CustomFieldDomain
{
    /// <summary>Max length of <see cref="Label"/>; mirrors <c>[StringLength]</c> on <see cref="CustomFieldDB.Label"/>.</summary>
    public const int LabelMaxLength = 200;

    /// <summary>Max length of <see cref="Formula"/>; mirrors <c>[StringLength]</c> on <see cref="CustomFieldDB.Formula"/>.</summary>
    public const int FormulaMaxLength = 500;

    /// <summary>
    /// FieldName must start with a letter or underscore followed by letters, digits or underscores;
    /// e.g. "Qty_2" passes, "2Qty" and "Qty-2" fail.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex IdentifierPattern =
        new("^[A-Za-z_][A-Za-z0-9_]*$", System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// Matched case-sensitively by Contains, so "ownColumn" is rejected.
    /// </summary>
    private static readonly string[] ValidSourceKinds =
        { "OwnColumn", "Related", "Formula" };

    /// <summary>
    /// Checked only for Related fields, and only when Aggregation is not blank.
    /// </summary>
    private static readonly string[] ValidAggregations =
        { "First", "Count", "Sum",
          "Min", "Max", "Avg" };

    /// <summary>
    /// Closed set of data types; anything else is rejected by Validate.
    /// </summary>
    private static readonly string[] ValidDataTypes =
        { "text", "number", "decimal",
          "date", "datetime",
          "checkbox", "boolean" };

    public int FieldId { get; set; }
    public required string EntityName { get; set; }
    public required string FieldName { get; set; }
    public string? Label { get; set; }
    public required string SourceKind { get; set; }
    public string? SourceColumn { get; set; }
    public string? RelatedNav { get; set; }
    public string? Aggregation { get; set; }
    public string? Formula { get; set; }
    public string DataType { get; set; } = "text";
    public int Visible { get; set; }
    public int VisibleInEditView { get; set; }
    public int Editable { get; set; }
    public int? MaxLength { get; set; }

    /// <summary>
    /// Throws <see cref="System.ComponentModel.DataAnnotations.ValidationException"/>
    /// describing every violation found. The aggregated message lets the
    /// frontend surface a single error toast listing all problems.
    /// </summary>
    public void Validate()
    {
        // Errors are collected rather than thrown one at a time, so all problems come out in a
        // single exception.
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(EntityName))
            errors.Add("EntityName is required.");

        if (string.IsNullOrWhiteSpace(FieldName) || !IdentifierPattern.IsMatch(FieldName))
            errors.Add("FieldName must be a valid identifier (letters, digits, underscores; not starting with a digit).");

        // Mirror the [StringLength(200)] check so API callers that bypass
        // front-end maxlength still get a consistent rejection.
        if (string.IsNullOrWhiteSpace(Label))
        {
            errors.Add("Label is required.");
        }
        else if (Label.Length > LabelMaxLength)
        {
            errors.Add($"Label allows at most {LabelMaxLength} characters; {Label.Length} were entered.");
        }

        if (Formula != null && Formula.Length > FormulaMaxLength)
        {
            errors.Add($"Formula allows at most {FormulaMaxLength} characters; {Formula.Length} were entered.");
        }

        // An unknown SourceKind is reported here and then matches no case in the switch below, so
        // no kind-specific checks run for it.
        if (!ValidSourceKinds.Contains(SourceKind))
            errors.Add($"SourceKind must be one of: {string.Join(", ", ValidSourceKinds)}.");

        // Reject unknown DataType values upstream so the frontend SELECT can
        // assume a clean closed set.
        if (!ValidDataTypes.Contains(DataType))
            errors.Add($"DataType must be one of: {string.Join(", ", ValidDataTypes)}.");

        // Each kind needs different inputs: OwnColumn a column, Related a navigation and a column,
        // Formula an expression.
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

        // Non-OwnColumn fields are read-only by definition (no single base
        // column to write back to).
        if (SourceKind != "OwnColumn")
            Editable = 0;

        // A field hidden from the edit view cannot be edited either.
        if (VisibleInEditView == 0)
            Editable = 0;

        // Editable is changed above even when validation then throws, so the object is mutated
        // either way.
        if (errors.Count > 0)
            throw new System.ComponentModel.DataAnnotations.ValidationException(string.Join(" ", errors));
    }
}

/// <summary>
/// API DTO with SourceKind as string.
/// </summary>
public class CustomFieldDto
{
    /// <summary>
    /// Code and Name are required by the API but have no matching column in CustomFieldDB.
    /// </summary>
    public required string Code { get; set; }
    public required string Name { get; set; }
    public int FieldId { get; set; }
    public required string EntityName { get; set; }
    public string FieldName { get; set; } = string.Empty;
    /// <summary>
    /// Display label.
    /// </summary>
    public string? Label { get; set; }
    public required string SourceKind { get; set; }
    public string? SourceColumn { get; set; }
    public string? RelatedNav { get; set; }
    public string? Aggregation { get; set; }
    public string? Formula { get; set; }
    /// <summary>
    /// Column data type (text / number / decimal / date / ...).
    /// </summary>
    public string DataType { get; set; } = "text";
    public int Visible { get; set; }
    /// <summary>
    /// Whether the field is shown in the edit view.
    /// </summary>
    public int VisibleInEditView { get; set; }
    /// <summary>
    /// Whether the field is cell-editable. Related / Formula fields are
    /// forced to <c>0</c> by <c>CustomFieldDomain.Validate()</c>.
    /// </summary>
    public int Editable { get; set; }
    public int? MaxLength { get; set; }
}
