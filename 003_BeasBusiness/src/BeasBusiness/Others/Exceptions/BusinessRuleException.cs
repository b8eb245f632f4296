namespace BeasBusiness.Others.Exceptions;

/// <summary>
/// A domain invariant was violated by an otherwise well-formed request.
/// </summary>
public sealed class BusinessRuleException(string code, string messageKey, string englishMessage) : InvalidOperationException(englishMessage)
{
    public string Code { get; } = code;
    public string MessageKey { get; } = messageKey;
    /// <summary>
    /// The default of 409 marks a conflict with the record's state, and callers can change it at
    /// initialization.
    /// </summary>
    public int Status { get; init; } = 409;
    public IReadOnlyDictionary<string, object?> Params { get; init; }
        = new Dictionary<string, object?>();
    /// <summary>
    /// Both dictionaries start out empty and never null, so readers need no null check.
    /// </summary>
    public IReadOnlyDictionary<string, object?> MessageParams { get; init; }
        = new Dictionary<string, object?>();

    /// <summary>
    /// Translation key of an outcome tied to this rule, or null when there is none.
    /// </summary>
    public string? OutcomeKey { get; init; }
}
