using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

/// <summary>
/// The owner entity's primary-key properties.
/// </summary>
internal sealed class CustomFieldKeyProperty
{
    public CustomFieldKeyProperty(string name, Type clrType)
    {
        Name = name;
        ClrType = clrType;
    }

    /// <summary>The owner entity's property name.</summary>
    public string Name { get; }

    /// <summary>The owner entity's property CLR type.</summary>
    public Type ClrType { get; }
}

/// <summary>
/// Key-filter machinery that makes projection queries translate to SQL: the
/// page query <c>WHERE key IN (...)</c> (single-part primary key) or the
/// expanded <c>OR</c>-of-<c>AND</c>-terms form (composite primary key). The
/// key values come from the <c>RowKey</c> opaque keys, never from SQL text.
/// </summary>
internal static class CustomFieldKeyFilter
{
    /// <summary>
    /// Maximum keys per page query - the composite form duplicates the
    /// parameter block per key, so pages are split into chunks of this size.
    /// </summary>
    public const int MaxKeysPerQuery = 500;

    /// <summary>Canonical trimmed form of a <c>RowKey</c> ('|'-separated parts).</summary>
    public static string NormaliseRowKey(string key)
        => key.IndexOf('|') < 0
            ? key.Trim()
            : string.Join('|', key.Split('|').Select(part => part.Trim()));

    /// <summary>
    /// The owner entity's primary-key properties, or none when the key is not
    /// a supported shape.
    /// </summary>
    public static IReadOnlyList<CustomFieldKeyProperty> RowKeyPropertiesOf(IEntityType? entityType)
    {
        var properties = PrimaryKeyOf(entityType);
        // Keys of more than four parts yield an empty list, which ForPage treats as "no filter"
        // and returns null.
        return properties.Count <= 4 ? properties : [];
    }

    /// <summary>
    /// The single-record filter <c>x =&gt; <paramref name="key"/> matches the
    /// primary key</c>, or null when a key part is missing from
    /// <paramref name="key"/> or its value does not convert to the CLR type.
    /// </summary>
    public static LambdaExpression? ForRecord(
        IEntityType entityType, IReadOnlyDictionary<string, string?> key)
    {
        var properties = PrimaryKeyOf(entityType);
        if (properties.Count == 0) return null;

        var x = Expression.Parameter(entityType.ClrType, "x");
        // Names match case-insensitively; a missing part gives a null value, which makes
        // AllPartsMatch reject the whole key.
        var values = properties
            .Select(p => key.FirstOrDefault(
                    k => string.Equals(k.Key, p.Name, StringComparison.OrdinalIgnoreCase))
                .Value)
            .ToArray();
        var predicate = AllPartsMatch(x, properties, values);
        return predicate is null ? null : Expression.Lambda(predicate, x);
    }

    /// <summary>
    /// The page filter matching any of <paramref name="keys"/> (one chunk of at
    /// most <see cref="MaxKeysPerQuery"/> keys): single-part primary key
    /// compiles to <c>Contains</c> =&gt; SQL <c>IN</c>, composite primary key to
    /// the expanded <c>OR</c>-of-<c>AND</c>-terms form. Null when no key converts.
    /// </summary>
    public static LambdaExpression? ForPage(Type clrType,
        IReadOnlyList<CustomFieldKeyProperty> properties,
        IReadOnlyList<string> keys)
    {
        if (properties.Count == 0) return null;

        var x = Expression.Parameter(clrType, "x");
        // A single-part key uses Contains so the provider can emit one IN list; composite keys
        // have no such translation.
        var body = properties.Count == 1
            ? KeyIn(x, properties[0], keys)
            : AnyKeyMatches(x, properties, keys);
        return body is null ? null : Expression.Lambda(body, x);
    }

    /// <summary>
    /// <paramref name="keys"/> split into match lambdas of at most
    /// <see cref="MaxKeysPerQuery"/> keys each - one page query per lambda.
    /// </summary>
    public static IReadOnlyList<LambdaExpression> ForPages(Type clrType,
        IReadOnlyList<CustomFieldKeyProperty> properties,
        IReadOnlyList<string> keys)
        => keys.Chunk(MaxKeysPerQuery)
            .Select(chunk => ForPage(clrType, properties, chunk))
            .OfType<LambdaExpression>().ToList();

    /// <summary>
    /// The owner entity record's primary-key property access:
    /// <c>EF.Property&lt;T&gt;(row, "Key")</c>.
    /// </summary>
    public static Expression KeyAccess(
        ParameterExpression row, CustomFieldKeyProperty property)
        => Expression.Call(typeof(EF), nameof(EF.Property), [property.ClrType],
            row, Expression.Constant(property.Name));

    private static IReadOnlyList<CustomFieldKeyProperty> PrimaryKeyOf(IEntityType? entityType)
    {
        var key = entityType?.FindPrimaryKey();
        return key is null
            ? []
            : key.Properties.Select(p => new CustomFieldKeyProperty(p.Name, p.ClrType)).ToList();
    }

    private static Expression? KeyIn(ParameterExpression row,
        CustomFieldKeyProperty property, IReadOnlyList<string> keys)
    {
        // The list is typed to the key's CLR type so Contains binds with matching generic
        // arguments.
        var typedKeys = (global::System.Collections.IList)Activator.CreateInstance(
            typeof(List<>).MakeGenericType(property.ClrType))!;
        foreach (var key in keys)
        {
            // Keys that do not convert are skipped instead of failing the whole page.
            if (CustomFieldValueConverter.TryToClrValue(key, property.ClrType, out var value)
                && value is not null)
            {
                typedKeys.Add(value); // the Contains sequence stays a constant
            }
        }
        // Null means no usable key, letting the caller skip the query instead of sending an empty
        // IN.
        if (typedKeys.Count == 0) return null;

        return Expression.Call(
            typeof(Enumerable), nameof(Enumerable.Contains), [property.ClrType],
            Expression.Constant(typedKeys,
                typeof(IEnumerable<>).MakeGenericType(property.ClrType)),
            KeyAccess(row, property));
    }

    private static Expression? AnyKeyMatches(ParameterExpression row,
        IReadOnlyList<CustomFieldKeyProperty> properties, IReadOnlyList<string> keys)
    {
        Expression? combined = null;
        foreach (var key in keys)
        {
            var parts = NormaliseRowKey(key).Split('|');
            // Keys with the wrong number of parts are skipped instead of failing the page.
            if (parts.Length != properties.Count) continue;
            var predicate = AllPartsMatch(row, properties, parts);
            if (predicate is not null)
                combined = combined is null ? predicate : Expression.OrElse(combined, predicate);
        }
        return combined;
    }

    private static Expression? AllPartsMatch(
        ParameterExpression row, IReadOnlyList<CustomFieldKeyProperty> properties, IReadOnlyList<string?> parts)
    {
        Expression? combined = null;
        for (var i = 0; i < properties.Count; i++)
        {
            // Any missing or non-converting part rejects the whole key, so no partial-key match is
            // built.
            if (parts[i] is null
                || !CustomFieldValueConverter.TryToClrValue(parts[i], properties[i].ClrType, out var value)
                || value is null)
            {
                return null;
            }

            var term = Expression.Equal(KeyAccess(row, properties[i]),
                Expression.Constant(value, properties[i].ClrType));
            combined = combined is null ? term : Expression.AndAlso(combined, term);
        }
        return combined;
    }
}
