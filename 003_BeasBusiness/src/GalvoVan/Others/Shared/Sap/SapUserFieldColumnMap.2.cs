using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace BeasBusiness.Others.Shared.Sap;

public static class SapUserFieldColumnMap
{
    /// <summary>
    /// Keyed weakly on the EF model so cached maps are released along with their model; each model
    /// caches one map per entity type.
    /// </summary>
    private static readonly ConditionalWeakTable<IModel, ConcurrentDictionary<Type, IReadOnlyDictionary<string, string>>>
        Cache = new();

    // Rewrites a request body so keys that are [Column] attribute names become the mapped database
    // column names. Keys whose attribute name and column already agree are left untouched, so a body
    // that already uses real column names passes through unchanged.
    public static Dictionary<string, object> Translate<TEntity>(DbContext context, Dictionary<string, object> body)
    {
        // The static lambda with a state argument avoids capturing context in a closure.
        IReadOnlyDictionary<string, string> map = Cache.GetOrCreateValue(context.Model)
            .GetOrAdd(typeof(TEntity), static (entity, model) => Build(model, entity), context.Model);

        // An empty map means no keys need renaming, so the original dictionary is returned as is,
        // not a copy.
        if (map.Count == 0)
            return body;

        Dictionary<string, object> translated = new(body.Count, StringComparer.Ordinal);
        foreach ((string key, object value) in body)
        {
            // If two keys map to the same column, the later one in enumeration order overwrites
            // the earlier.
            translated[map.GetValueOrDefault(key, key)] = value;
        }
        return translated;
    }

    private static IReadOnlyDictionary<string, string> Build(IModel model, Type entityType)
    {
        // Types that are not entities in this model get an empty map, so their bodies pass through
        // unchanged.
        IEntityType? entity = model.FindEntityType(entityType);
        if (entity == null)
            return new Dictionary<string, string>();

        Dictionary<string, string> map = new(StringComparer.Ordinal);
        foreach (IProperty property in entity.GetProperties())
        {
            // Shadow properties have no PropertyInfo and are skipped.
            string? attributeName = property.PropertyInfo?.GetCustomAttribute<ColumnAttribute>()?.Name;
            string? columnName = property.GetColumnName();

            if (attributeName != null && columnName != null && !string.Equals(attributeName, columnName, StringComparison.Ordinal))
            {
                map[attributeName] = columnName;
            }
        }
        return map;
    }
}
