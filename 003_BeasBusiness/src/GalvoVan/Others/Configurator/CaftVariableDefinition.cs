namespace BeasBusiness.Others.Configurator;

/// <summary>
/// Definition of a configurator variable: its origin, unit, column type ("N" is numeric),
/// decimal digits, choices and validity ("global" or local).
/// </summary>
internal record CaftVariableDefinition
{
    public required string Name { get; init; }
    public string? Description { get; init; }
    public string? OriginType { get; init; }
    public string? OriginName { get; init; }
    public string? Unit { get; init; }
    public string? ColumnType { get; init; }
    public int Decimals { get; init; }
    public bool AlwaysAsk { get; init; }
    public string? Choices { get; init; }
    public string? Validity { get; init; }
    public bool InInlineFormula { get; init; }

    /// <summary>
    /// Only ColumnType "N" (any case) is numeric; null or any other value counts as non-numeric.
    /// </summary>
    public bool IsNumeric => string.Equals(ColumnType, "N", StringComparison.OrdinalIgnoreCase);

    public bool HasNoOrigin => string.IsNullOrWhiteSpace(OriginType);

    /// <summary>
    /// Falls back to Name when OriginName is blank; otherwise the trimmed OriginName is used.
    /// </summary>
    public string EffectiveOriginName => string.IsNullOrWhiteSpace(OriginName) ? Name : OriginName.Trim();
}
