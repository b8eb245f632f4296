using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;

namespace ValdaVex.Others.Shared;

/// <summary>
/// Keeps OData `$select` to what the returned DTO can project.
///
/// A `$select` that names `*` or a collection property is removed entirely, because EF cannot
/// project it. Fields the DTO does not declare are trimmed from the list; if none of the requested
/// fields exist, `$select` is removed and the action runs as if it had not been sent.
/// </summary>
public sealed class ODataSelectGuardFilter(ILogger<ODataSelectGuardFilter> logger) : IActionFilter
{
    private const string SelectParameter = "$select";

    // The DTO behind each controller never changes between requests, so the reflection is paid
    // once.
    private static readonly ConcurrentDictionary<Type, DtoProperties> PropertyCache = new();

    public void OnActionExecuting(ActionExecutingContext context)
    {
        var request = context.HttpContext.Request;

        // A missing or empty $select means no projection was requested, so there is nothing to
        // guard.
        if (!request.Query.TryGetValue(SelectParameter, out var requested) || StringValues.IsNullOrEmpty(requested))
            return;

        // Only actions whose return type unwraps to a known collection of DTOs are guarded; any
        // other shape passes through as it is.
        var elementType = ResolveElementType(context.ActionDescriptor as ControllerActionDescriptor);
        if (elementType is null)
            return;

        var properties = PropertyCache.GetOrAdd(elementType, Describe);

        // Example: "Id, Name,,Lines" splits to Id, Name and Lines, with empty entries dropped.
        var names = requested.ToString()
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // `*` and any collection property are the two spellings EF rejects.
        if (names.Any(field => field == "*" || properties.Collections.Contains(field)))
        {
            logger.LogDebug(
                "Dropping $select on {Dto}: it names a collection property ({Collections}) that EF cannot project.",
                elementType.Name,
                string.Join(", ", properties.Collections));

            DropSelect(request);
            return;
        }

        // Unknown fields are removed rather than forwarded.
        var scalars = names.Where(properties.Scalars.Contains).ToArray();

        if (scalars.Length == 0)
        {
            logger.LogDebug(
                "Dropping $select on {Dto}: none of the requested fields ({Requested}) exist on the DTO.",
                elementType.Name,
                string.Join(", ", names));

            DropSelect(request);
            return;
        }

        // Names are matched case-insensitively. If every requested field is known, the query
        // string is left untouched.
        var unknown = names.Where(field => !properties.Scalars.Contains(field)).ToArray();
        if (unknown.Length == 0)
            return;

        logger.LogDebug(
            "Trimming $select on {Dto}: it names {Count} field(s) the DTO does not expose ({Unknown}).",
            elementType.Name,
            unknown.Length,
            string.Join(", ", unknown));

        // Only $select is replaced; every other query parameter is copied back unchanged.
        request.QueryString = QueryString.Create(request.Query.Select(parameter =>
            parameter.Key == SelectParameter
                ? new KeyValuePair<string, StringValues>(parameter.Key, string.Join(',', scalars))
                : parameter));
    }

    public void OnActionExecuted(ActionExecutedContext context)
    {
    }

    private static void DropSelect(HttpRequest request)
    {
        request.QueryString = QueryString.Create(request.Query
            .Where(parameter => parameter.Key != SelectParameter));
    }

    private static Type? ResolveElementType(ControllerActionDescriptor? descriptor)
    {
        var returnType = descriptor?.MethodInfo.ReturnType;
        if (returnType is null)
            return null;

        returnType = Unwrap(returnType, typeof(Task<>), typeof(ValueTask<>));
        returnType = Unwrap(returnType, typeof(ActionResult<>));

        // A non-generic return type has no element type to guard, so the filter stays out of the
        // way.
        if (!returnType.IsGenericType || returnType == typeof(string))
            return null;

        var definition = returnType.GetGenericTypeDefinition();
        var collection = definition == typeof(IQueryable<>)
            || definition == typeof(IEnumerable<>)
            || definition == typeof(ICollection<>)
            || definition == typeof(IList<>)
            || definition == typeof(List<>);

        // Only these collection shapes are recognised; any other generic type resolves to no DTO.
        return collection ? returnType.GetGenericArguments()[0] : null;
    }

    private static Type Unwrap(Type type, params Type[] wrappers) =>
        type.IsGenericType && wrappers.Contains(type.GetGenericTypeDefinition())
            ? type.GetGenericArguments()[0]
            : type;

    // A `string` is enumerable and must not be read as a collection.
    private static DtoProperties Describe(Type dtoType)
    {
        var properties = dtoType.GetProperties(BindingFlags.Public | BindingFlags.Instance);

        // Both sets ignore case, so "name" in $select matches a property called Name.
        return new DtoProperties(
            properties.Where(IsCollection).Select(property => property.Name).ToHashSet(StringComparer.OrdinalIgnoreCase),
            properties.Where(property => !IsCollection(property)).Select(property => property.Name)
                .ToHashSet(StringComparer.OrdinalIgnoreCase));
    }

    private static bool IsCollection(PropertyInfo property) =>
        property.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(property.PropertyType);

    private sealed record DtoProperties(
        HashSet<string> Collections,
        HashSet<string> Scalars);
}
