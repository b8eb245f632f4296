using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace BeasBusiness.Others.Shared.Sap;

/// <summary>
/// Translates body keys from the column names declared by <see cref="ColumnAttribute"/> on an
/// entity's properties to the store column names of the EF model, where the two differ.
/// The discrepancies are read from EF metadata and cached per model and entity type.
/// </summary>
public static class SapUserFieldColumnMap
{
    /// <summary>
    /// Keyed weakly by model, so cached maps are released together with their model; per type, the
    /// map is built once.
    /// </summary>
    private static readonly ConditionalWeakTable<IModel, ConcurrentDictionary<Type, IReadOnlyDictionary<string, string>>> Cache = new();

    /// <summary>
    /// Returns <paramref name="body"/> with every key that has a discrepancy for
    /// <typeparamref name="TEntity"/> rewritten to the store column name; other keys are passed
    /// through. Returns the original instance when <typeparamref name="TEntity"/> has no
    /// discrepancies.
    /// </summary>
    public static Dictionary<string, object> Translate<TEntity>(DbContext context, Dictionary<string, object> body)
    {
        var discrepancies = Cache.GetValue(context.Model, static model => new ConcurrentDictionary<Type, IReadOnlyDictionary<string, string>>())
            .GetOrAdd(typeof(TEntity), entity => Build(context, entity));

        if (discrepancies.Count == 0)
            return body;

        // Ordinal comparison matches the discrepancy map, so keys that differ only in case are not
        // translated.
        var translated = new Dictionary<string, object>(body.Count, StringComparer.Ordinal);
        foreach (var (key, value) in body)
            translated[discrepancies.GetValueOrDefault(key, key)] = value;
        return translated;
    }

    private static IReadOnlyDictionary<string, string> Build(DbContext context, Type entityType)
    {
        var entity = context.Model.FindEntityType(entityType);
        // A type outside the model yields an empty map, so bodies for it pass through
        // untranslated.
        if (entity == null)
            return new Dictionary<string, string>();

        var discrepancies = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var property in entity.GetProperties())
        {
            // Only properties with an explicit [Column] whose name differs from the model's
            // relational column name are recorded.
            var attributeName = property.PropertyInfo?.GetCustomAttribute<ColumnAttribute>()?.Name;
            // GetColumnName can differ from the attribute when model configuration renames the
            // column after the attribute was applied.
            var storeColumn = property.GetColumnName();
            if (attributeName != null && storeColumn != null && !string.Equals(attributeName, storeColumn, StringComparison.Ordinal))
                discrepancies[attributeName] = storeColumn;
        }
        return discrepancies;
    }
}
