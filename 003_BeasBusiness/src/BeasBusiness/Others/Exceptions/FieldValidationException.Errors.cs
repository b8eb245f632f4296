namespace BeasBusiness.Others.Exceptions;

/// <summary>
/// The rest of FieldValidationException: the constructor its factories, FieldErrors.ThrowIfAny
/// and the domain Validate methods call with the collected field errors. Written from those
/// callers. The message names each failed field with its rule; ParamName is the field when only
/// one failed.
/// </summary>
public sealed partial class FieldValidationException
{
    public FieldValidationException(IReadOnlyList<FieldError> errors)
        : base(string.Join(" ", errors.Select(error => $"{error.Field}: {error.Rule}.")),
            errors.Count == 1 ? errors[0].Field : null)
    {
        Errors = errors;
    }
}
