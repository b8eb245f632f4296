namespace BeasBusiness.Others.Configurator;

/// <summary>
/// A BEAS_VARIABLE row as CAFT needs it, with the validity, decimals and
/// choices the sheet UI uses.
/// </summary>
internal record CaftVariableDefinition
{
    public required string Name { get; init; }
    public string? Description { get; init; }

    /// <summary>'C' constant, 'P' price list field, 'S' row field, or null for an input variable.</summary>
    public string? OriginType { get; init; }
    public string? OriginName { get; init; }

    public string? Unit { get; init; }

    /// <summary>'N' numeric, 'D' date or 'S' text.</summary>
    public string? ColumnType { get; init; }
    /// <summary>
    /// Number of decimal places the sheet UI shows for this variable.
    /// </summary>
    public int Decimals { get; init; }

    /// <summary>
    /// U_ALWAYS_ASK = 'Y'. The UI forces the input open even when a value is
    /// already stored.
    /// </summary>
    public bool AlwaysAsk { get; init; }

    /// <summary>U_CHOICES: the N/A/Y catalog.</summary>
    public string? Choices { get; init; }

    /// <summary>U_VALIDITY: empty or 'position' = position scope, 'global' = persists across positions.</summary>
    public string? Validity { get; init; }

    /// <summary>Column type is numeric.</summary>
    public bool IsNumeric => string.Equals(ColumnType, "N", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Null origin type marks an input variable that the user fills in.
    /// </summary>
    public bool HasNoOrigin => string.IsNullOrWhiteSpace(OriginType);

    /// <summary>Name used to look the field/constant up; falls back to the variable name.</summary>
    public string EffectiveOriginName =>
        string.IsNullOrWhiteSpace(OriginName) ? Name : OriginName.Trim();
}
