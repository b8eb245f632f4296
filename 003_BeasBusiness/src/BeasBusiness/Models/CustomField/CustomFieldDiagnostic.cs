namespace BeasBusiness.Models.CustomField;

/// <summary>
/// One problem found while resolving a custom field; OccurredAtUtc is not set by default and stays
/// DateTime.MinValue unless given.
/// </summary>
public sealed record CustomFieldDiagnostic
{
    public required string FieldName { get; init; }
    public required string Message { get; init; }
    public DateTime OccurredAtUtc { get; init; }
}

/// <summary>The compatibility rules between the custom-field <c>dataType</c> vocabulary
/// ({text, number, decimal, date, datetime, checkbox, boolean}) and a database
/// column's native type.</summary>
public static class CustomFieldTypeRules
{
    /// <summary>
    /// Public and mutable array; changing an element changes every fallback list returned for
    /// unknown types.
    /// </summary>
    public static readonly string[] AllDataTypes = ["text", "number", "decimal", "date", "datetime", "checkbox", "boolean"];

    /// <summary>
    /// Groups below are the compatibility sets; a dataType belongs to exactly one, so compatibility
    /// is membership in the same group.
    /// </summary>
    private static readonly string[] Numeric = ["number", "decimal"];
    private static readonly string[] Temporal = ["date", "datetime"];
    /// <summary>
    /// Checkbox is grouped with text, so it may sit on a text column but not on a bit or boolean
    /// column.
    /// </summary>
    private static readonly string[] Textual = ["text", "checkbox"];
    private static readonly string[] Boolean = ["boolean"];

    /// <summary>
    /// Null becomes an empty string, which matches no known type and so falls to each switch's
    /// default arm.
    /// </summary>
    private static string Normalise(string? nativeType) => (nativeType ?? string.Empty).Trim().ToLowerInvariant();

    /// <summary>The CLR type a <c>dataType</c> maps to.</summary>
    public static Type ClrTypeForDataType(string dataType) => dataType switch
    {
        "number" => typeof(int?),
        "decimal" => typeof(decimal?),
        "date" or "datetime" => typeof(DateTime?),
        "boolean" => typeof(bool?),
        _ => typeof(string),
    };

    /// <summary>The nearest CLR type for a native column type. Returns <c>null</c>
    /// for an unrecognised type.</summary>
    public static Type? ClrTypeForNativeType(string? nativeType) => Normalise(nativeType) switch
    {
        "bit" or "boolean" => typeof(bool?),
        "int" or "tinyint" or "integer" or "smallint" => typeof(int?),
        "bigint" => typeof(long?),
        "decimal" or "numeric" or "money" or "smallmoney" or "smalldecimal" => typeof(decimal?),
        "float" or "real" or "double" => typeof(double?),
        "date" or "timestamp" or "datetime" or "longdate" or "seconddate" or "datetime2" or "smalldatetime" => typeof(DateTime?),
        "datetimeoffset" => typeof(DateTimeOffset?),
        "uniqueidentifier" => typeof(Guid?),
        "varchar" or "nvarchar" or "char" or "nchar" or "text" or "ntext" or "alphanum" or "shorttext" or "clob" or "nclob" => typeof(string),
        _ => null,
    };

    /// <summary>Which <c>dataType</c> values may describe a column whose native type
    /// is <paramref name="nativeType"/>. An unrecognised type allows every
    /// <c>dataType</c>.</summary>
    public static IReadOnlyList<string> AllowedDataTypesFor(string? nativeType) => Category(nativeType) switch
    {
        "numeric" => Numeric,
        "temporal" => Temporal,
        "text" => Textual,
        "boolean" => Boolean,
        _ => AllDataTypes,
    };

    /// <summary>The default <c>dataType</c> for a native type.</summary>
    public static string SuggestDataType(string? nativeType) => Normalise(nativeType) switch
    {
        "int" or "tinyint" or "integer" or "smallint" or "bigint" => "number",
        "decimal" or "numeric" or "smallmoney" or "money" or "float" or "real" or "double" or "smalldecimal" => "decimal",
        "bit" or "boolean" => "boolean",
        "date" => "date",
        "datetime" or "datetimeoffset" or "smalldatetime" or "longdate" or "seconddate" or "datetime2" or "timestamp" => "datetime",
        _ => "text",
    };

    /// <summary>Whether <paramref name="dataType"/> may describe a column whose
    /// native type is <paramref name="nativeType"/>, compared case-insensitively
    /// against <see cref="AllowedDataTypesFor"/>.</summary>
    public static bool IsCompatible(string dataType, string? nativeType) =>
        AllowedDataTypesFor(nativeType).Contains(dataType, StringComparer.OrdinalIgnoreCase);

    /// <summary>The compatibility set keyed by a declared <c>dataType</c> rather
    /// than a native type.</summary>
    public static IReadOnlyList<string> AllowedDataTypesLike(string? dataType) => dataType switch
    {
        "number" or "decimal" => Numeric,
        "date" or "datetime" => Temporal,
        "text" or "checkbox" => Textual,
        "boolean" => Boolean,
        _ => AllDataTypes,
    };

    /// <summary>The <c>dataType</c> for a declared CLR type, nullable or not.</summary>
    public static string DataTypeForClrType(Type clrType) =>
        (Nullable.GetUnderlyingType(clrType) ?? clrType) switch
        {
            var t when t == typeof(bool) => "boolean",
            var t when t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte) => "number",
            var t when t == typeof(decimal) || t == typeof(double) || t == typeof(float) => "decimal",
            var t when t == typeof(DateOnly) => "date",
            var t when t == typeof(DateTime) || t == typeof(DateTimeOffset) => "datetime",
            _ => "text",
        };

    /// <summary>
    /// Must list the same native types as ClrTypeForNativeType and SuggestDataType; a type missing
    /// here is "unknown" and allows every dataType. Example: "NVARCHAR " normalises to "nvarchar",
    /// giving "text", so only text and checkbox are allowed. Note bigint is numeric here even
    /// though its CLR type is long.
    /// </summary>
    private static string Category(string? nativeType) => Normalise(nativeType) switch
    {
        "int" or "tinyint" or "integer" or "decimal" or "numeric" or "smallmoney" or "money" or "float" or "real" or "double" or "smalldecimal" or "smallint" or "bigint" => "numeric",
        "date" or "datetime" or "datetimeoffset" or "smalldatetime" or "longdate" or "seconddate" or "datetime2" or "timestamp" => "temporal",
        "bit" or "boolean" => "boolean",
        "varchar" or "nvarchar" or "char" or "nchar" or "text" or "ntext" or "alphanum" or "shorttext" or "clob" or "nclob" => "text",
        _ => "unknown",
    };
}
