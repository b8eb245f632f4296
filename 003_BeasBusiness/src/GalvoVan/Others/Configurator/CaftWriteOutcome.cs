namespace BeasBusiness.Others.Configurator;

/// <summary>
/// Result of one value write: Previous/Written are the values before and after the write.
/// </summary>
internal record CaftWriteOutcome
{
    /// <summary>
    /// Changed is meaningful only when Succeeded is true; Failed leaves it false.
    /// </summary>
    public bool Succeeded { get; init; }
    public bool Changed { get; init; }
    public string? Previous { get; init; }
    public string? Written { get; init; }
    /// <summary>
    /// Failure stays empty on success, so callers can test Succeeded instead of checking for null.
    /// </summary>
    public string Failure { get; init; } = string.Empty;

    internal static CaftWriteOutcome Failed(string failure) => new() { Succeeded = false, Failure = failure };

    internal static CaftWriteOutcome Stored(string? previous, string? written, bool changed) => new()
    {
        Succeeded = true,
        Changed = changed,
        Previous = previous,
        Written = written,
    };
}
