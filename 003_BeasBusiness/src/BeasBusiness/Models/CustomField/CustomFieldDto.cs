/*
 * Carries a custom-field definition across the public boundary. It has the same shape as
 * CustomFieldDomain plus the Code and Name members.
 */
namespace BeasBusiness.Models.CustomField;

public class CustomFieldDto
{
    public required string Code { get; set; }

    public required string Name { get; set; }

    public int FieldId { get; set; }
    public required string EntityName { get; set; }
    /// <summary>
    /// Defaults to empty rather than being required. An empty name fails CustomFieldDomain's
    /// identifier check if copied across unchanged.
    /// </summary>
    public string FieldName { get; set; } = string.Empty;
    public string? Label { get; set; }
    public required string SourceKind { get; set; }
    public string? SourceColumn { get; set; }
    public string? RelatedNav { get; set; }
    public string? Aggregation { get; set; }
    public string? Formula { get; set; }
    public int Visible { get; set; }
    public int VisibleInEditView { get; set; }
    public int Editable { get; set; }
    public int? MaxLength { get; set; }
    public string DataType { get; set; } = "text";
}
