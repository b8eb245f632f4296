using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BeasBusiness.Models.Audit;

namespace BeasBusiness.Others.Audit;

// Selectable entity catalogue for the audit UI. Discovered by scanning
// [Auditable]-marked entities, so adding another audited entity is a single
// attribute on the entity and no registration.
public sealed class AuditableEntityRegistry : IAuditableEntityRegistry
{
    private readonly ConcurrentDictionary<Type, string> typeToName;
    private readonly Dictionary<string, AuditableEntityInfo> byName;
    private readonly IReadOnlyList<string> names;
    private readonly IReadOnlyList<AuditableEntityInfo> all;

    public AuditableEntityRegistry()
    {
        typeToName = new ConcurrentDictionary<Type, string>();
        byName = new Dictionary<string, AuditableEntityInfo>(StringComparer.Ordinal);

        // Scanned from this assembly, where the audited entities live.
        foreach (var type in typeof(AuditableEntityRegistry).Assembly.GetTypes())
        {
            // inherit: false means a subclass of an audited type is only listed if it carries its
            // own attribute.
            var attribute = type.GetCustomAttribute<AuditableAttribute>(inherit: false);
            if (attribute == null)
            {
                continue;
            }

            // Explicit Name wins; otherwise fall back to the type name without
            // a trailing "DB" suffix.
            var entityName = string.IsNullOrWhiteSpace(attribute.Name)
                ? StripDbSuffix(type.Name)
                : attribute.Name;
            // Two types resolving to the same name both keep their type mapping, but byName keeps
            // only the last one's category.
            typeToName[type] = entityName;
            byName[entityName] = new AuditableEntityInfo(entityName, attribute.Category);
        }

        // Distinct is needed because several types can share one entity name; OrderBy uses the
        // current culture's string comparison.
        names = typeToName.Values.Distinct().OrderBy(n => n).ToList();
        // Sorted by category, then name, so the UI can group entries in a single pass.
        all = byName.Values.OrderBy(e => e.Category).ThenBy(e => e.Name).ToList();
    }

    public IReadOnlyList<string> GetEntityNames()
    {
        return names;
    }

    public IReadOnlyList<AuditableEntityInfo> GetAll()
    {
        return all;
    }

    public string TryGetEntityName(Type clrType)
    {
        return typeToName.TryGetValue(clrType, out var entityName) ? entityName : null;
    }

    public AuditableEntityInfo TryGetByName(string entityName)
    {
        // Lookup is ordinal and case-sensitive, matching the comparer given to byName; a null name
        // throws.
        return byName.TryGetValue(entityName, out var info) ? info : null;
    }

    private static string StripDbSuffix(string typeName)
    {
        // Only an uppercase "DB" suffix is removed, so "CustomerDB" becomes "Customer" while
        // "CustomerDb" stays as is.
        return typeName.EndsWith("DB", StringComparison.Ordinal)
            ? typeName.Substring(0, typeName.Length - 2)
            : typeName;
    }
}
