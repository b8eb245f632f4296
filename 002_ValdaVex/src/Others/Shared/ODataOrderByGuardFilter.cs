/*
 * Rewrites the $orderby query before the action runs. It finds the element type of the collection
 * the action returns and looks up, once per type, which public properties carry StoredAsCharFlag.
 * It then swaps asc and desc on each simple clause that names one of those properties. The query
 * string is rebuilt only when at least one clause was swapped, and all other clauses and
 * parameters keep their values. Nothing happens after the action.
 */
using System.Collections.Concurrent;
using System.Reflection;
using BeasBusiness.Models.System.Metadata;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;

namespace ValdaVex.Others.Shared;

/// <summary>
/// Reverses the sort direction of `$orderby` clauses on DTO properties marked with
/// `StoredAsCharFlag`, so ordering on the character-stored flag matches the order of the
/// `bool` the DTO exposes for it.
/// </summary>
public sealed class ODataOrderByGuardFilter(ILogger<ODataOrderByGuardFilter> logger) : IActionFilter
{
    private const string OrderByParameter = "$orderby";

    // The DTO behind each controller never changes between requests, so the reflection is paid once.
    private static readonly ConcurrentDictionary<Type, HashSet<string>> CharFlagCache = new();

    public void OnActionExecuting(ActionExecutingContext context)
    {
        var request = context.HttpContext.Request;

        if (!request.Query.TryGetValue(OrderByParameter, out var orderBy) || StringValues.IsNullOrEmpty(orderBy))
            return;

        var elementType = ResolveElementType(context.ActionDescriptor as ControllerActionDescriptor);
        if (elementType is null)
            return;

        // A type with no flagged properties caches an empty set, so every later request for it
        // stops here.
        var charFlags = CharFlagCache.GetOrAdd(elementType, DescribeCharFlags);
        if (charFlags.Count == 0)
            return;

        // Clauses are split on commas and trimmed, so "Active desc, Name" gives ["Active desc",
        // "Name"]. The rewrite rejoins them with bare commas.
        var clauses = orderBy.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var rewritten = new string[clauses.Length];
        var flipped = new List<string>();

        for (var index = 0; index < clauses.Length; index++)
            rewritten[index] = Flip(clauses[index], charFlags, flipped);

        if (flipped.Count == 0)
            return;

        logger.LogDebug(
            "Reversing $orderby on {Dto} for {Count} character-stored flag(s) ({Fields}).",
            elementType.Name,
            flipped.Count,
            string.Join(", ", flipped));

        // The query string is rebuilt from the parsed query, and only the $orderby value is
        // replaced by the rewritten clauses.
        request.QueryString = QueryString.Create(request.Query.Select(parameter =>
            parameter.Key == OrderByParameter
                ? new KeyValuePair<string, StringValues>(parameter.Key, string.Join(',', rewritten))
                : parameter));
    }

    public void OnActionExecuted(ActionExecutedContext context)
    {
    }

    private static string Flip(string clause, HashSet<string> charFlags, List<string> flipped)
    {
        var parts = clause.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        // Only a bare `Property` or `Property asc|desc` is rewritten; anything else is returned
        // untouched.
        if (parts.Length is < 1 or > 2 || !charFlags.Contains(parts[0]))
            return clause;

        // A bare property name counts as ascending, so "Active" becomes "Active desc". Despite its
        // name, this variable holds either direction word.
        var descending = parts.Length == 2 ? parts[1] : "asc";

        if (!descending.Equals("asc", StringComparison.OrdinalIgnoreCase)
            && !descending.Equals("desc", StringComparison.OrdinalIgnoreCase))
            return clause;

        // The collected names feed the debug log and decide whether the query string must be
        // rebuilt.
        flipped.Add(parts[0]);

        return descending.Equals("asc", StringComparison.OrdinalIgnoreCase)
            ? $"{parts[0]} desc"
            : $"{parts[0]} asc";
    }

    /// <summary>
    /// One Task&lt;&gt; or ValueTask&lt;&gt; layer is stripped, then one ActionResult&lt;&gt;
    /// layer. For example, Task&lt;ActionResult&lt;IQueryable&lt;ItemDto&gt;&gt;&gt; resolves to
    /// ItemDto. Any other shape returns null, and the filter leaves the query alone.
    /// </summary>
    private static Type? ResolveElementType(ControllerActionDescriptor? descriptor)
    {
        var returnType = descriptor?.MethodInfo.ReturnType;
        if (returnType is null)
            return null;

        returnType = Unwrap(returnType, typeof(Task<>), typeof(ValueTask<>));
        returnType = Unwrap(returnType, typeof(ActionResult<>));

        if (!returnType.IsGenericType || returnType == typeof(string))
            return null;

        var definition = returnType.GetGenericTypeDefinition();
        var collection = definition == typeof(IQueryable<>)
            || definition == typeof(IEnumerable<>)
            || definition == typeof(ICollection<>)
            || definition == typeof(IList<>)
            || definition == typeof(List<>);

        return collection ? returnType.GetGenericArguments()[0] : null;
    }

    private static Type Unwrap(Type type, params Type[] wrappers) =>
        type.IsGenericType && wrappers.Contains(type.GetGenericTypeDefinition())
            ? type.GetGenericArguments()[0]
            : type;

    /// <summary>
    /// Names match without regard to case, so a clause naming "active" still finds a property
    /// declared Active.
    /// </summary>
    private static HashSet<string> DescribeCharFlags(Type dtoType) => dtoType
        .GetProperties(BindingFlags.Public | BindingFlags.Instance)
        .Where(property => property.GetCustomAttribute<StoredAsCharFlagAttribute>() is not null)
        .Select(property => property.Name)
        .ToHashSet(StringComparer.OrdinalIgnoreCase);
}
