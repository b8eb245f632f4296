/*
 * Builds, once at construction, a catalogue of permission resources by reflecting over the types
 * in its own assembly that carry PermissionResourceAttribute, along with a map from each such type
 * to its resource code. Types marked NoPermissionResource with a non-empty CoveredBy are mapped to
 * that resource but add no catalogue entry. The catalogue is deduplicated by code and sorted, and
 * every later lookup reads only these two cached collections.
 */
using System.Reflection;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Others.Permissions;

public sealed class PermissionRegistry : IPermissionRegistry
{
    private readonly IReadOnlyList<PermissionInfo> all;
    private readonly IReadOnlyDictionary<Type, string> typeToResource;

    public PermissionRegistry()
    {
        var all = new List<PermissionInfo>();
        var map = new Dictionary<Type, string>();

        // Scan this assembly for [PermissionResource] classes.
        foreach (var type in typeof(PermissionRegistry).Assembly.GetTypes())
        {
            // Passing false means only attributes declared directly on the type count; subclasses
            // of attributed classes are not picked up.
            var attr = type.GetCustomAttribute<PermissionResourceAttribute>(false);
            if (attr is null)
            {
                var none = type.GetCustomAttribute<NoPermissionResourceAttribute>(false);
                // A null or empty CoveredBy leaves the type unmapped, so GetResourceForType
                // returns null for it.
                if (none?.CoveredBy is { Length: > 0 })
                    map[type] = none.CoveredBy;
                continue;
            }

            var description = attr.Description is { Length: > 0 }
                ? attr.Description
                : $"Access {attr.Resource}";

            map[type] = attr.Resource;
            // SupportsFullControl is the inverse of the attribute's ReadOnly flag, and the
            // resource doubles as the code.
            all.Add(new PermissionInfo(
                Code: attr.Resource,
                Resource: attr.Resource,
                Category: attr.Category,
                Module: attr.Module,
                Description: description,
                SupportsFullControl: !attr.ReadOnly));
        }

        // When several types share one code, g.Last() keeps the entry from the type enumerated
        // last, so GetTypes order decides which Category, Module and Description survive.
        typeToResource = map;
        // Stable, de-duplicated ordering (Category, Module, Code). Several CLR types
        // can share one resource; only one entry per resource code is kept.
        this.all = all
            .GroupBy(p => p.Code, StringComparer.Ordinal)
            .Select(g => g.Last())
            .OrderBy(p => p.Category, StringComparer.Ordinal)
            .ThenBy(p => p.Module, StringComparer.Ordinal)
            .ThenBy(p => p.Code, StringComparer.Ordinal)
            .ToList();
    }

    public IReadOnlyList<PermissionInfo> GetAll() => all;

    public string? GetResourceForType(Type clrType) =>
        typeToResource.TryGetValue(clrType, out var resource) ? resource : null;

    /// <summary>
    /// Unknown codes fall back to Read, as do read-only ones; only an exact ordinal match whose
    /// entry supports full control yields FullControl, found by a linear scan of the list.
    /// </summary>
    public AccessLevel GetMaxGrantableLevel(string resource)
    {
        var info = all.FirstOrDefault(p => string.Equals(p.Code, resource, StringComparison.Ordinal));
        return info?.SupportsFullControl == true ? AccessLevel.FullControl : AccessLevel.Read;
    }
}
