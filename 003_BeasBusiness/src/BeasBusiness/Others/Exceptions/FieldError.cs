namespace BeasBusiness.Others.Exceptions;

/// <summary>
/// One fact about one field, as structured data a consumer can turn into its own messages — or
/// use to know which reference to correct.
/// </summary>
public sealed record FieldError(string Field, FieldRule Rule)
{
    /// <summary>
    /// These are set only for the rules that use them, for example MaxLength sets Max and
    /// ActualLength.
    /// </summary>
    public decimal? Min { get; init; }
    public decimal? Max { get; init; }

    public int? ActualLength { get; init; }

    /// <summary>
    /// This is set only for ReferenceNotFound, and it names the record the field pointed at that
    /// was not found.
    /// </summary>
    public EntityReference? Reference { get; init; }

    /// <summary>The submitted value, when the failure is about which one was taken.</summary>
    public object? Value { get; init; }

    /// <summary>
    /// Who else already uses the value, as a name the client can show.
    /// </summary>
    public string? UsedBy { get; init; }
}
