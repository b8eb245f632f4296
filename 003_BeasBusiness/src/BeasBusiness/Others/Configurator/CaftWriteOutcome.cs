namespace BeasBusiness.Others.Configurator;

/// <summary>
/// What one STORE does, returned from the storage seam. The interpreter calls
/// an interface and acts on the outcome, so whether the write happened is
/// always reported back.
/// </summary>
internal record CaftWriteOutcome
{
    /// <summary>False when the destination was not writable.</summary>
    public bool Succeeded { get; init; }

    /// <summary>
    /// Whether the write changed the stored value. A STORE that computes the
    /// value already stored does not raise it.
    /// </summary>
    public bool Changed { get; init; }

    /// <summary>The value stored before this write.</summary>
    public string? Previous { get; init; }

    /// <summary>The exact string stored, after the destination's own rounding.</summary>
    public string? Written { get; init; }

    /// <summary>Why the write could not be applied. Empty when Succeeded is true.</summary>
    public string Failure { get; init; } = string.Empty;

    /// <summary>
    /// Previous and Written stay null on failure, so callers must check Succeeded before reading
    /// them.
    /// </summary>
    internal static CaftWriteOutcome Failed(string failure) => new()
    {
        Succeeded = false,
        Failure = failure,
    };

    /// <summary>
    /// Changed is taken from the caller as given; this method does not compare previous with
    /// written.
    /// </summary>
    internal static CaftWriteOutcome Stored(string previous, string written, bool changed) => new()
    {
        Succeeded = true,
        Changed = changed,
        Previous = previous,
        Written = written,
    };
}
