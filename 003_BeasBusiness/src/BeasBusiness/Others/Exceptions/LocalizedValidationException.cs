using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Others.Exceptions;

/// <summary>
/// A validation refusal that carries a translation key with its English fallback and typed
/// parameters.
/// </summary>
public sealed class LocalizedValidationException(
    string messageKey,
    string englishMessage,
    IReadOnlyDictionary<string, object?>? parameters) : ValidationException(englishMessage)
{
    /// <summary>
    /// This overload gives null parameters, which marks the message as fixed.
    /// </summary>
    public LocalizedValidationException(string messageKey, string englishMessage)
        : this(messageKey, englishMessage, null) { }

    /// <summary>
    /// The English text becomes Exception.Message, so it is still shown when there is no
    /// translation for the key.
    /// </summary>
    public string MessageKey { get; } = messageKey;

    /// <summary>
    /// Parameters for localized messages, in the same vocabulary as
    /// <see cref="BusinessRuleException.Params"/>. Null means a fixed message.
    /// </summary>
    public IReadOnlyDictionary<string, object?>? Parameters { get; } = parameters;
}
