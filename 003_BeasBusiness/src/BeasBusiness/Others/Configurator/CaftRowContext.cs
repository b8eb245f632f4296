namespace BeasBusiness.Others.Configurator;

/// <summary>
/// The document/row the current CAFT belongs to. Read-only from a formula's
/// point of view: the interpreter exposes row fields but never writes them.
/// </summary>
internal record CaftRowContext
{
    /// <summary>
    /// DocEntry, LineNumber and PositionId together identify the row and position the formula runs
    /// for.
    /// </summary>
    public required int DocEntry { get; init; }
    public required int LineNumber { get; init; }
    public required int PositionId { get; init; }

    /// <summary>The item of the line this sheet belongs to.</summary>
    public string? ItemCode { get; init; }
    public string? Variant { get; init; }

    /// <summary>The field the formula targets.</summary>
    public required string Field { get; init; }

    /// <summary>Every BEAS_VARIABLE already filled for this row and position.</summary>
    public required Dictionary<string, string> BeasVariables { get; init; }
}
