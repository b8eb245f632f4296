using System.Collections.Concurrent;
using System.Reflection;

using ValdaVex.Infrastructure.Errors;

using BeasBusiness.Models.System.Metadata;
using BeasBusiness.Services.Repositories.System;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;

namespace ValdaVex.Infrastructure.Filters;

/// <summary>
/// Refuses a write the database could only reject later or truncate: text
/// longer than its column, or a fraction in a field of scale zero. Text
/// the database refuses as null is written back as empty text.
/// </summary>
internal sealed class FieldLengthValidationFilter(IMetadataService metadataService, ExceptionClassifier classifier) : IAsyncActionFilter
{
    /// <summary>
    /// POST, PUT and PATCH arguments are checked against the field
    /// constraints the metadata service reports for their type.
    /// </summary>
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        HttpRequest request = context.HttpContext.Request;
        string method = request.Method;
        if (HttpMethods.IsPost(method) || HttpMethods.IsPut(method) || HttpMethods.IsPatch(method))
        {
            List<ApiErrorDetail> errors = await CollectErrorsAsync(context);
            if (errors.Count > 0)
            {
                context.Result = ApiErrorWriter.ToResult(context.HttpContext, classifier.ValidationFailed(errors));
                return;
            }

            // Empty text is written only after every check has passed, so a refused request leaves
            // its arguments as they were bound.
            await StoreClearedTextAsEmptyAsync(context);
        }

        await next();
    }

    /// <summary>
    /// Each string argument over its declared maximum length, and each
    /// decimal carrying a fraction in a field of scale zero.
    /// </summary>
    private async Task<List<ApiErrorDetail>> CollectErrorsAsync(ActionExecutingContext context)
    {
        List<ApiErrorDetail> errors = [];

        foreach (object argument in context.ActionArguments.Values)
        {
            // Strings and value types carry no properties with column constraints, so only
            // reference-type DTOs are looked up.
            if (argument is null || argument is string || argument.GetType().IsValueType)
            {
                continue;
            }

            IReadOnlyDictionary<string, FieldConstraintsDto> constraints =
                await metadataService.GetConstraintsForDtoAsync(argument.GetType(), context.HttpContext.RequestAborted);
            // A type the metadata service knows nothing about is let through unchecked.
            if (constraints is null)
            {
                continue;
            }

            foreach (PropertyInfo property in StringPropertiesOf(argument.GetType()))
            {
                // Null text is not measured here; a property without a known column is skipped.
                if (property.GetValue(argument) is not string text || !constraints.TryGetValue(property.Name, out FieldConstraintsDto? column))
                {
                    continue;
                }

                // A column with no maximum length accepts any length. For example, 12 characters
                // against a maximum of 10 yields one error.
                if (column.MaxLength is int maxLength && text.Length > maxLength)
                {
                    errors.Add(classifier.MaxLengthExceeded(property.Name, maxLength, text.Length));
                }
            }

            foreach (PropertyInfo property in DecimalPropertiesOf(argument.GetType()))
            {
                if (property.GetValue(argument) is not decimal value)
                {
                    continue;
                }

                // Only scale zero is checked: 4.5 is refused there, while 4.0 equals its
                // truncation and passes. Fractions in columns of other scales are not checked
                // against their scale.
                if (constraints.TryGetValue(property.Name, out FieldConstraintsDto? column)
                    && column.Scale is 0 && value != decimal.Truncate(value))
                {
                    errors.Add(classifier.WholeNumberRequired(property.Name));
                }
            }
        }

        return errors;
    }

    /// <summary>
    /// A null in a text property the database refuses null for is written
    /// back as empty text.
    /// </summary>
    private async Task StoreClearedTextAsEmptyAsync(ActionExecutingContext context)
    {
        foreach (object argument in context.ActionArguments.Values)
        {
            if (argument is null || argument is string || argument.GetType().IsValueType)
            {
                continue;
            }

            IReadOnlySet<string> clearable = await metadataService.GetTextPropertiesRejectingNullAsync(
                argument.GetType(), context.HttpContext.RequestAborted);
            // An empty set means no property of this type needs a null replaced, so the property
            // scan is skipped.
            if (clearable.Count is 0)
            {
                continue;
            }

            foreach (PropertyInfo property in StringPropertiesOf(argument.GetType()))
            {
                // Only a null is replaced; text the caller sent, including empty text, is left as
                // it is.
                if (property.CanWrite && property.GetValue(argument) is null && clearable.Contains(property.Name))
                {
                    property.SetValue(argument, string.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Property lists are cached per type for the lifetime of the process, so reflection runs once
    /// per DTO type; the concurrent dictionaries let parallel requests share the cache.
    /// </summary>
    private static PropertyInfo[] StringPropertiesOf(Type type) => StringProperties.GetOrAdd(
        type,
        static t => Array.FindAll(t.GetProperties(BindingFlags.Public | BindingFlags.Instance), static p => p.PropertyType == typeof(string) && p.CanRead));

    /// <summary>
    /// Every readable decimal or nullable-decimal property.
    /// </summary>
    private static PropertyInfo[] DecimalPropertiesOf(Type type) => DecimalProperties.GetOrAdd(
        type,
        static t => Array.FindAll(t.GetProperties(BindingFlags.Public | BindingFlags.Instance), static p => (p.PropertyType == typeof(decimal) || p.PropertyType == typeof(decimal?)) && p.CanRead));

    private static readonly ConcurrentDictionary<Type, PropertyInfo[]> StringProperties = new();

    private static readonly ConcurrentDictionary<Type, PropertyInfo[]> DecimalProperties = new();
}
