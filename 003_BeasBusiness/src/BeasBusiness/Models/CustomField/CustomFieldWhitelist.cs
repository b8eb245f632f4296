namespace BeasBusiness.Models.CustomField;

/// <summary>
/// Column metadata row as read from the database catalog; IsNullable stays a string, so its values
/// are whatever the catalog query returns.
/// </summary>
internal class DbColumnInfoDB
{
    public string SchemaName { get; set; } = string.Empty;
    public string TableName { get; set; } = string.Empty;
    public string ColumnName { get; set; } = string.Empty;
    public string DataType { get; set; } = string.Empty;
    public int? MaxLength { get; set; }
    public string? IsNullable { get; set; }
}

/// <summary>One resolved custom column.</summary>
public sealed record ResolvedCustomColumn
{
    public required string FieldName { get; init; }

    /// <summary>Where the column's value comes from, e.g. <c>"OwnColumn"</c>,
    /// <c>"Related"</c> or <c>"Formula"</c>.</summary>
    public required string SourceKind { get; init; }

    public required string Label { get; init; }
    public required string DataType { get; init; }
    public bool DefaultVisible { get; init; }
    public bool VisibleInEditView { get; init; }
    public int FieldId { get; init; }
    public bool Editable { get; init; }
    /// <summary>
    /// Set to null! so required-init callers must assign it; reading it unset yields null.
    /// </summary>
    public Type StorageClrType { get; init; } = null!;
    /// <summary>
    /// Only meaningful for projected source kinds; may be null otherwise.
    /// </summary>
    public string? SourceColumn { get; init; }
    public string? RelatedNav { get; init; }
    public string? Aggregation { get; init; }
    public string? Formula { get; init; }

    /// <summary>True for an own column, a related-resource column or a formula;
    /// false for every other source kind.</summary>
    public bool IsProjected => SourceKind is "OwnColumn" or "Related" or "Formula";
}
