using ValdaVex.Infrastructure.Errors;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;

namespace ValdaVex.Infrastructure.Errors;

internal static class ValidationAttributeDetail
{
    /// <summary>
    /// Null when no argument, path or attribute yields a coded detail; the caller then keeps its
    /// general message.
    /// </summary>
    public static ApiErrorDetail? Find(ExceptionClassifier classifier, ActionContext context, string field, string modelStateMessage)
    {
        // Only an action about to run has arguments to read.
        if (context is not ActionExecutingContext executing)
            return null;

        // An indexed path names an element of a collection, which is not
        // followed.
        if (field.Contains('['))
            return null;

        // The first argument that holds the path decides the result; later arguments are not
        // inspected.
        foreach (var argument in executing.ActionArguments.Values)
        {
            // A scalar argument has no properties to carry a rule.
            if (argument is null || argument is string or ValueType)
                continue;

            // A path that resolves to no property gives no attribute to check, so the next
            // argument is tried.
            if (!TryRead(argument, field, out var property, out var value) || property is null)
                continue;

            // The object that owns the property gives rules such as a comparison their context.
            var owner = argument;
            if (field.Contains('.'))
                TryRead(argument, field[..field.LastIndexOf('.')], out _, out owner);
            var validationContext = new ValidationContext(owner!) { MemberName = property.Name };

            // Attributes are re-run against the current value to find the one that failed, since
            // model state keeps only the message.
            return property.GetCustomAttributes<ValidationAttribute>()
                .Where(attribute => attribute.GetValidationResult(value, validationContext) != ValidationResult.Success)
                .Select(attribute => Describe(classifier, attribute, field, value, modelStateMessage))
                .FirstOrDefault(detail => detail is not null);
        }

        // No argument holds the path: there is no rule to inspect.
        return null;
    }

    /// <returns>Null for an attribute with no stable code.</returns>
    private static ApiErrorDetail? Describe(ExceptionClassifier classifier, ValidationAttribute attribute, string field, object? value, string modelStateMessage)
    {
        // Zero for values without a length, so a length rule on such a value still reports zero.
        var length = LengthOf(value);

        // A StringLength rule that failed with the value at or above its minimum is taken to have
        // exceeded its maximum.
        var detail = attribute switch
        {
            RequiredAttribute => classifier.Required(field),
            StringLengthAttribute stringLength when length < stringLength.MinimumLength => classifier.MinLengthNotMet(field, stringLength.MinimumLength, length),
            StringLengthAttribute stringLength => classifier.MaxLengthExceeded(field, stringLength.MaximumLength, length),
            MaxLengthAttribute maxLength => classifier.MaxLengthExceeded(field, maxLength.Length, length),
            MinLengthAttribute minLength => classifier.MinLengthNotMet(field, minLength.Length, length),
            RangeAttribute range => classifier.OutOfRange(field, Bound(range.Minimum), Bound(range.Maximum)),
            _ => null
        };

        // A rule with its own message keeps it: the model state's message
        // is that message.
        return detail is not null && attribute.ErrorMessage is not null
            ? detail with { Message = modelStateMessage }
            : detail;
    }

    /// <returns>False when the path names nothing.</returns>
    private static bool TryRead(object root, string path, out PropertyInfo? property, out object? value)
    {
        property = null;
        value = root;

        // Segments are matched case-insensitively, since a model state key may differ in case from
        // the property name.
        foreach (var segment in path.Split('.'))
        {
            if (value is null)
                return false;

            property = value.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(candidate => candidate.Name.Equals(segment, StringComparison.OrdinalIgnoreCase));

            if (property is null)
                return false;

            value = property.GetValue(value);
        }

        // Not reached for a path with no segments: Split always yields at least one, even for an
        // empty path.
        return property is not null;
    }

    // Anything else has no length to speak of.
    private static int LengthOf(object? value) => value switch
    {
        string text => text.Length,
        System.Collections.ICollection collection => collection.Count,
        _ => 0
    };

    // A range bound as a number; null when it is not one or is too large.
    private static decimal? Bound(object? bound)
    {
        // Bounds can be int, double or strings parsed by the attribute, so each is read through
        // its invariant string form.
        var parsed = double.TryParse(Convert.ToString(bound, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var number);

        // Bounds at or beyond int.MaxValue, e.g. a double.MaxValue upper bound, become null rather
        // than overflowing the decimal cast.
        return parsed && !(Math.Abs(number) >= int.MaxValue) ? (decimal)number : null;
    }
}
