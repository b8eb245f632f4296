namespace BeasBusiness.Others.Exceptions;

public sealed partial class FieldValidationException
{
    /// <summary>
    /// One or more fields broke a rule; the message names each field with its rule, so logs read
    /// without the structured list.
    /// </summary>
    public FieldValidationException(IReadOnlyList<FieldError> errors)
        : base("Validation failed: " + string.Join(", ", errors.Select(e => $"{e.Field} ({e.Rule})")))
    {
        Errors = errors;
    }
}
