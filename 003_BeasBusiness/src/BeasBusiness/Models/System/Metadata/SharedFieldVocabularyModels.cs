namespace BeasBusiness.Models.System.Metadata;

/// <summary>
/// The database-derived physical facts of one column, captured from an open
/// <c>DbConnection</c>.
/// </summary>
/// <param name="MaxLength">
/// For string/byte-array columns: <c>character_maximum_length</c>
/// (<c>CHARACTER_MAXIMUM_LENGTH</c>). <c>null</c> when the column has no length
/// limit or the type is not length-bounded.
/// </param>
/// <param name="Precision">For decimal/numeric columns: the column precision.</param>
/// <param name="Scale">For decimal/numeric columns: the column scale.</param>
/// <param name="NotNull">Whether the column is physically <c>NOT NULL</c>.</param>
public sealed record ColumnFacts(
    int? MaxLength,
    int? Precision,
    int? Scale,
    bool NotNull = false);

/// <summary>
/// Sparse constraint description, mirroring the participant's existing
/// <c>fieldMetadata[field].constraints</c> shape from
/// <c>time-receipts.edit.js</c> (<c>{ required, maxLength, type, min, ...}</c>).
/// </summary>
public class FieldConstraintsDto
{
    /// <summary>
    /// Defaults to false, so only constraints that are set are sent, keeping the shape sparse.
    /// </summary>
    public bool Required { get; set; }

    /// <summary>Matches the participant JSON property name <c>maxLength</c>.</summary>
    public int? MaxLength { get; set; }
    public int? MinLength { get; set; }
    /// <summary>
    /// Double rather than decimal to match JSON numbers on the client. Very precise decimal bounds
    /// may therefore lose digits.
    /// </summary>
    public double? Min { get; set; }
    public double? Max { get; set; }
    public int? Scale { get; set; }
    public string? Pattern { get; set; }
    /// <summary>
    /// Defaults to "string", so numeric fields must set Type explicitly.
    /// </summary>
    public string Type { get; set; } = "string";
}

/// <summary>
/// Marks a property whose physical database column is stored as a single-character
/// CHAR flag (<c>'Y' </c>/ <c>'N'</c> / empty), to distinguish it from a genuine
/// scalar field that happens to be stored as CHAR(1).
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class StoredAsCharFlagAttribute : Attribute;
