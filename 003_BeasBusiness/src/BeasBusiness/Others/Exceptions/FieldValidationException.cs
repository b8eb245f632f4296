/*
 * Argument exception that carries a list of per-field failures; each factory method builds one
 * holding a single FieldError, and ReferenceNotFound also names the missing entity and key.
 */
namespace BeasBusiness.Others.Exceptions;

/// <summary>
/// What failed, on which field, with which facts.
/// </summary>
public sealed partial class FieldValidationException : ArgumentException
{
    public IReadOnlyList<FieldError> Errors { get; }

    public static FieldValidationException Required(string field)
        => new([new FieldError(field, FieldRule.Required)]);

    public static FieldValidationException ReferenceNotFound(string field, string entity, object key)
        => new([new FieldError(field, FieldRule.ReferenceNotFound)
        {
            Reference = new EntityReference(entity, [key]),
        }]);
}
