/*
 * Pairs a custom field name with a lambda over one entity, which the value reader splices into its
 * row query.
 */
namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

using global::System.Linq.Expressions;

internal sealed class CustomFieldProjection
{
    public CustomFieldProjection(string fieldName, LambdaExpression value)
    {
        FieldName = fieldName;
        Value = value;
    }

    public string FieldName { get; }

    public LambdaExpression Value { get; }
}
