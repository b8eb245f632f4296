using System.Collections.Concurrent;
using System.Reflection;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace ValdaVex.Others.Shared;

/// <summary>
/// For every mutating call (POST/PUT/PATCH) it reads each action argument and checks its string
/// properties against the maximum lengths the metadata service reports for the DTO. A breach
/// short-circuits with 400 and the action is never run.
///
/// The same stage clears fields the caller set to null: a string property the metadata service
/// reports as rejecting null is set to string.Empty on the bound argument before the action runs.
/// </summary>
public sealed class FieldLengthValidationFilter(IMetadataService metadataService) : IAsyncActionFilter
{
    private static readonly ConcurrentDictionary<Type, PropertyInfo[]> StringProperties = new();

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        if (HttpMethods.IsPost(context.HttpContext.Request.Method)
            || HttpMethods.IsPut(context.HttpContext.Request.Method)
            || HttpMethods.IsPatch(context.HttpContext.Request.Method))
        {
            // Length checks run before any null is replaced, so a 400 leaves the bound arguments
            // exactly as they were bound.
            var errors = await CollectErrorsAsync(context);
            if (errors.Count > 0)
            {
                context.Result = BuildResult(errors);
                return;
            }

            // Only reached when no field is too long; emptying nulls here cannot change the
            // outcome of the length check.
            await StoreClearedTextAsEmptyAsync(context);
        }

        await next();
    }

    private async Task<List<FieldLengthError>> CollectErrorsAsync(ActionExecutingContext context)
    {
        var errors = new List<FieldLengthError>();

        foreach (var argument in context.ActionArguments.Values)
        {
            // Strings and value types are skipped because only reference-type arguments carry DTO
            // properties to inspect.
            if (argument is null || argument is string || argument.GetType().IsValueType)
                continue;

            var dtoType = argument.GetType();
            var constraints = await metadataService.GetConstraintsForDtoAsync(
                dtoType,
                context.HttpContext.RequestAborted);

            // A null constraint map means the service knows nothing about this DTO, so it is not
            // checked.
            if (constraints is null) continue;

            foreach (var property in StringPropertiesOf(dtoType))
            {
                // A null value is never counted as too long; it is left to the emptying step
                // below.
                if (property.GetValue(argument) is not string value) continue;

                if (!constraints.TryGetValue(property.Name, out var constraint)) continue;

                // A constraint without MaxLength sets no limit. Example: limit 50 with a
                // 53-character value records (Field, 50, 53).
                if (constraint.MaxLength is { } limit && value.Length > limit)
                {
                    errors.Add(new FieldLengthError(property.Name, limit, value.Length));
                }
            }
        }

        return errors;
    }

    /// <summary>
    /// Empties the text the caller cleared. A writable string property is only emptied when it is
    /// null and the metadata service lists it among the text properties that reject null.
    /// </summary>
    private async Task StoreClearedTextAsEmptyAsync(ActionExecutingContext context)
    {
        foreach (var argument in context.ActionArguments.Values)
        {
            if (argument is null || argument is string || argument.GetType().IsValueType)
                continue;

            var dtoType = argument.GetType();
            var nonNullable = await metadataService.GetTextPropertiesRejectingNullAsync(
                dtoType,
                context.HttpContext.RequestAborted);

            // An empty set means no property of this DTO needs emptying, so the reflection walk is
            // skipped.
            if (nonNullable.Count == 0) continue;

            foreach (var property in StringPropertiesOf(dtoType))
            {
                // Read-only properties are skipped because SetValue would throw on them.
                if (!property.CanWrite) continue;

                if (property.GetValue(argument) is null && nonNullable.Contains(property.Name))
                    property.SetValue(argument, string.Empty);
            }
        }
    }

    /// <summary>
    /// Cached per runtime type; both steps share the same list of public readable string
    /// properties.
    /// </summary>
    private static PropertyInfo[] StringPropertiesOf(Type type) => StringProperties.GetOrAdd(type,
        t => Array.FindAll(t.GetProperties(BindingFlags.Instance | BindingFlags.Public),
            p => p.PropertyType == typeof(string) && p.CanRead));

    private static IActionResult BuildResult(List<FieldLengthError> errors)
    {
        // Every breach is reported in one response, not only the first, e.g. "Name is 53
        // characters; the maximum is 50."
        var detail = string.Join(" ", errors.Select(e =>
            $"{e.Field} is {e.ActualLength} characters; the maximum is {e.MaxLength}."));

        var body = new { error = new { status = StatusCodes.Status400BadRequest, message = detail, errors } };
        return new JsonResult(body, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status400BadRequest };
    }

    private sealed record FieldLengthError(string Field, int MaxLength, int ActualLength);
}
