using System.Collections;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace ValdaVex.Infrastructure.Filters;

/// <summary>Fingerprints one stored record.</summary>
internal static class RecordVersion
{
    /// <summary>
    /// Unit separator: a control character unlikely to appear in a column value, so adjacent
    /// name=value pairs cannot run together.
    /// </summary>
    private const char FieldSeparator = '\u001F';
    /// <summary>
    /// Stands for a null column value, so null and the empty string fingerprint differently.
    /// </summary>
    private const string NullValue = "\0";

    /// <summary>Reads the row and versions it. Null when it is not stored.</summary>
    public static async Task<string?> ComputeAsync(DbContext db, string table, object?[] key, IReadOnlyCollection<string> ignoredProperties, IReadOnlyCollection<string> includedTables, CancellationToken cancellation
)
    {
        var model = EntityOf(db, table);

        var keyProperties = model.FindPrimaryKey()?.Properties ?? [];

        // A key of the wrong arity is a caller mistake, not an absent row, so it throws rather
        // than returning null.
        if (keyProperties.Count != key.Length)
            throw new InvalidOperationException($"{table} has a {keyProperties.Count}-column key; optimistic concurrency was given {key.Length} key arguments.");

        var typedKey = TypedKey(keyProperties, key);
        // A key that cannot be typed cannot match any row; treated as not stored.
        if (typedKey is null)
            return null;

        // Invoke returns the generic loader's task boxed as object; the cast restores it so it can
        // be awaited.
        var reader = (Task<object?>)LoadMethod.MakeGenericMethod(model.ClrType).Invoke(null, [db, keyProperties, typedKey, cancellation])!;

        var row = await reader;
        if (row is null)
            return null;

        var rootFingerprint = Of(model, row, ignoredProperties);

        // With no children the row's own hash is the version, not a hash of that hash.
        if (includedTables.Count == 0)
            return rootFingerprint;

        // The aggregate, not the row: editing a child is a write to the
        // aggregate, and a root version that ignored it would let that
        // lost update through here.
        var aggregate = new StringBuilder(rootFingerprint);

        // Ordinal order makes the aggregate independent of the order the caller listed the tables
        // in.
        foreach (var included in includedTables.Order(StringComparer.Ordinal))
        {
            // The table name marks where each child set begins, so rows moved between two included
            // tables still change the version.
            aggregate.Append(FieldSeparator).Append(IncludedTable.Parse(included).Table).Append(':');

            foreach (var childFingerprint in await ChildVersionsAsync(db, included, keyProperties, typedKey, cancellation))
                aggregate.Append(childFingerprint);
        }

        return Hashed(aggregate.ToString());
    }

    private static async Task<IEnumerable<string>> ChildVersionsAsync(DbContext db, string includedTable, IReadOnlyList<IProperty> parentKey, object?[] key, CancellationToken cancellation)
    {
        var included = IncludedTable.Parse(includedTable);
        var child = EntityOf(db, included.Table);

        // A child is related to its root through the root's primary key.
        // Without named columns, the child's columns carry the parent
        // key's names.
        var columns = included.Columns
            ?? parentKey.Select(property => property.Name).ToList();

        // Child columns are matched positionally against the parent key, so there can be no more
        // of them than key values.
        if (columns.Count > parentKey.Count)
            throw new InvalidOperationException($"{includedTable} names more columns than the parent key has.");

        var keyProperties = columns.Select(column => child.FindProperty(column)
            ?? throw new InvalidOperationException($"{included.Table} has no {column} to relate it to its parent for optimistic concurrency."
            )).ToList();

        // Only the leading parent key values are used; e.g. a two-column parent key with one named
        // child column filters on the first value only.
        var childKey = TypedKey(keyProperties, key.Take(keyProperties.Count).ToArray());
        // A key that cannot be converted to the child's column types matches no children, so the
        // set is empty.
        if (childKey is null)
            return [];

        var reader = (Task<List<object>>)LoadAllMethod.MakeGenericMethod(child.ClrType).Invoke(null, [db, keyProperties, childKey, cancellation])!;

        var rows = await reader;

        // Rows come back in no stored order. Ordinal, so the same rows
        // fingerprint to the same value everywhere.
        return rows.Select(row => Of(child, row, [])).Order(StringComparer.Ordinal);
    }

    // Key values arrive untyped; each is converted to the type of the
    // column it is matched against. Null when one cannot be.
    private static object?[]? TypedKey(IReadOnlyList<IProperty> keyProperties, object?[] key)
    {
        var typed = new object?[key.Length];

        for (var i = 0; i < key.Length; i++)
        {
            // A null key value cannot be converted with ChangeType; it is handled before the
            // conversion.
            if (key[i] is null)
            {
                // Only a string column has a value to stand in for null.
                if (keyProperties[i].ClrType != typeof(string))
                    return null;

                typed[i] = string.Empty;

                continue;
            }

            try
            {
                // Invariant culture so a string key such as "1.5" converts the same on every
                // server.
                typed[i] = Convert.ChangeType(key[i], Nullable.GetUnderlyingType(keyProperties[i].ClrType) ?? keyProperties[i].ClrType, CultureInfo.InvariantCulture);
            }
            catch (Exception caught) when (caught is InvalidCastException or FormatException or OverflowException)
            {
                // Only conversion failures mean "no such row"; any other exception still
                // propagates.
                return null;
            }
        }

        return typed;
    }

    /// <summary>The columns that decide whether two rows are the same thing.</summary>
    /// <remarks>
    /// Shadow properties, the audit stamps and any column the caller
    /// names are left out; the rest are read in ordinal name order, each
    /// as its name and its value.
    /// </remarks>
    public static string Of(IEntityType model, object row, IReadOnlyCollection<string> ignoredProperties)
    {
        var fingerprint = new StringBuilder();

        // Ordinal order keeps the fingerprint stable whatever order the model reports its
        // properties in.
        var columns = model.GetProperties()
            .Where(property => !property.IsShadowProperty())
            .Where(property => !AuditStamps.Contains(property.Name) && !ignoredProperties.Contains(property.Name))
            .OrderBy(property => property.Name, StringComparer.Ordinal);

        foreach (var property in columns)
            fingerprint.Append(property.Name).Append('=').Append(Format(property.GetGetter().GetClrValue(row))).Append(FieldSeparator);

        return Hashed(fingerprint.ToString());
    }

    /// <summary>A compare value: base64 SHA-256, quoted, valid as an ETag.</summary>
    /// <remarks>
    /// Only a stored value is compared, and a comparison is byte for
    /// byte, which is what a strong entity tag asks for.
    /// </remarks>
    private static string Hashed(string text)
    {
        // UTF-8 before hashing, so the same text gives the same hash on every platform.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(text));

        return "\"" + Convert.ToBase64String(hash) + "\"";
    }

    private static IEntityType EntityOf(DbContext db, string table)
    {
        // Table names are compared case-insensitively, so "Orders" and "orders" resolve to the
        // same entity.
        var entities = db.Model.GetEntityTypes()
            .Where(entity => string.Equals(entity.GetTableName(), table, StringComparison.OrdinalIgnoreCase))
            .ToList();

        // One table, one entity; anything else is not something this
        // module should be guessing at.
        return entities is { Count: 1 } single
            ? single[0]
            : throw new InvalidOperationException($"{table} must be mapped by exactly one entity for optimistic concurrency; found {entities.Count}.");
    }

    // One string per value: dates round-trip, byte arrays as base64,
    // anything formattable in the invariant culture.
    private static string Format(object? value) => value switch
    {
        null => NullValue,
        DateTime time => time.ToString("O", CultureInfo.InvariantCulture),
        byte[] bytes => Convert.ToBase64String(bytes),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty
    };

    // The entity type is only known at run time, so the generic loaders
    // are closed over it by reflection.
    private static readonly MethodInfo LoadMethod = typeof(RecordVersion).GetMethod(nameof(LoadAsync), BindingFlags.Static | BindingFlags.NonPublic)!;
    /// <summary>
    /// Looked up once per type; MakeGenericMethod then closes them for each entity.
    /// </summary>
    private static readonly MethodInfo LoadAllMethod = typeof(RecordVersion).GetMethod(nameof(LoadAllAsync), BindingFlags.Static | BindingFlags.NonPublic)!;

    /// <summary>
    /// AsNoTracking: the row is only read for its values, and a tracked instance in the context is
    /// not returned in its place.
    /// </summary>
    private static async Task<object?> LoadAsync<TEntity>(DbContext db, IReadOnlyList<IProperty> keyProperties, object?[] key, CancellationToken cancellation) where TEntity : class =>
        await db.Set<TEntity>().AsNoTracking().Where(MatchesKey<TEntity>(keyProperties, key)).FirstOrDefaultAsync(cancellation);

    private static async Task<List<object>> LoadAllAsync<TEntity>(DbContext db, IReadOnlyList<IProperty> keyProperties, object?[] key, CancellationToken cancellation) where TEntity : class =>
        (await db.Set<TEntity>().AsNoTracking().Where(MatchesKey<TEntity>(keyProperties, key)).ToListAsync(cancellation)).Cast<object>().ToList();

    // Each key value is read from a box, so the query carries it as a
    // parameter rather than a constant.
    private static Expression<Func<TEntity, bool>> MatchesKey<TEntity>(IReadOnlyList<IProperty> keyProperties, object?[] key)
    {
        var row = Expression.Parameter(typeof(TEntity), "row");

        // The conditions are joined with AndAlso, so every key column must match; Aggregate throws
        // on an empty key list.
        var body = keyProperties
            .Select((property, i) => Expression.Equal(
                Expression.Property(row, property.PropertyInfo!),
                Expression.Convert(Expression.Field(Expression.Constant(new StrongBox<object?>(key[i])), nameof(StrongBox<object?>.Value)), property.ClrType)))
            .Aggregate(Expression.AndAlso);

        return Expression.Lambda<Func<TEntity, bool>>(body, row);
    }

    /// <summary>
    /// Stamps change on every save, so including them would change the version even when no data
    /// changed.
    /// </summary>
    private static readonly HashSet<string> AuditStamps = new(StringComparer.Ordinal)
    {
        "CreatedTimestamp",
        "CreatedUser",
        "ModifiedTimestamp",
        "ModifiedUser"
    };
}
