using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using BeasBusiness.Data;
using BeasBusiness.Models.System.Metadata;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.System.Metadata;

/// <summary>
/// Reads the physical column lengths from the database catalog, one set
/// per tenant database. Each provider queries its own table: SQL Server through
/// INFORMATION_SCHEMA.COLUMNS, HANA through SYS.TABLE_COLUMNS. The result is cached per tenant
/// for the life of the process. If the catalog read fails the service falls back to the model constraints.
/// </summary>
public sealed class SchemaConstraintsProvider : ISchemaConstraintsProvider
{
    // Reading a database's column catalog when the cache is cold is a scan of the whole
    // information_schema (tens of thousands of rows), which on a cloud database runs longer than any
    // reasonable save should wait. The first read is started by a background pass at sign-in, so a
    // save normally finds it already in memory; a save that does not wait for a read that has not
    // finished and falls back to the declared constraints (the field's own length) for that column,
    // rather than holding up every save in the meantime.
    private static readonly TimeSpan FirstReadBudget = TimeSpan.FromSeconds(2);

    /// <summary>
    /// One lazy task per provider and tenant key, shared by every instance and kept for the life of
    /// the process; a failed read caches an empty snapshot, so that tenant gets no catalog facts
    /// until restart.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Lazy<Task<Snapshot>>> Cache = new();
    private readonly IServiceScopeFactory scopeFactory;
    private readonly TenantProvider tenantProvider;
    private readonly ILogger<SchemaConstraintsProvider> logger;

    private const string MssqlQuery =
        "SELECT TABLE_NAME, COLUMN_NAME, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, IS_NULLABLE\r\n" +
        "FROM INFORMATION_SCHEMA.COLUMNS\r\n" +
        "WHERE CHARACTER_MAXIMUM_LENGTH IS NOT NULL OR NUMERIC_PRECISION IS NOT NULL";

    // The HANA catalog stores the declared length (a CHAR(10) is LENGTH 10, not its byte count), so
    // multibyte text is never under-counted. Only the text and decimal families matter; the rest
    // are held by their declared constraints.
    private const string HanaQuery =
        "SELECT TABLE_NAME, COLUMN_NAME, LENGTH, SCALE, DATA_TYPE_NAME, IS_NULLABLE\r\n" +
        "FROM SYS.TABLE_COLUMNS\r\n" +
        "WHERE SCHEMA_NAME = CURRENT_SCHEMA\r\n" +
        "  AND DATA_TYPE_NAME IN ('NVARCHAR', 'VARCHAR', 'CHAR', 'NCHAR', 'ALPHANUM', 'SHORTTEXT',\r\n" +
        "                         'DECIMAL', 'SMALLDECIMAL')";

    private static readonly HashSet<string> HanaTextTypes =
        new(StringComparer.OrdinalIgnoreCase) { "NVARCHAR", "VARCHAR", "CHAR", "NCHAR", "ALPHANUM", "SHORTTEXT" };

    public SchemaConstraintsProvider(IServiceScopeFactory scopeFactory, TenantProvider tenantProvider,
        ILogger<SchemaConstraintsProvider> logger)
    {
        this.scopeFactory = scopeFactory;
        this.tenantProvider = tenantProvider;
        this.logger = logger;
    }

    public async Task<IReadOnlyDictionary<string, ColumnFacts>?> GetColumnFactsAsync(string table,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(table))
        {
            return null;
        }

        var snapshot = GetSnapshotAsync();

        // A read that has not finished yet is not waited on: the save continues with the declared
        // constraints rather than holding the whole save up for the catalog scan.
        if (await Task.WhenAny(snapshot, Task.Delay(FirstReadBudget, cancellationToken)) != snapshot)
        {
            // Null means "no catalog facts"; callers must treat it the same as an unknown table
            // and use the declared constraints.
            return null;
        }

        // Table lookup ignores case because the snapshot dictionaries use OrdinalIgnoreCase.
        return (await snapshot).Tables.GetValueOrDefault(table);
    }

    private Task<Snapshot> GetSnapshotAsync()
    {
        var tenant = tenantProvider.GetTenantId();
        var key = $"{tenantProvider.GetProvider()}|{tenant}";

        // GetOrAdd can run the factory twice under a race, but only the stored Lazy is ever
        // evaluated, so the catalog is scanned at most once per key.
        return Cache.GetOrAdd(key, _ => new Lazy<Task<Snapshot>>(() => ReadSchemaAsync(tenant))).Value;
    }

    private async Task<Snapshot> ReadSchemaAsync(string tenant)
    {
        using var scope = scopeFactory.CreateScope();
        // The read runs in its own scope with the tenant pinned, because the task outlives the
        // request that started it and later callers may belong to other requests.
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(tenant);

        var context = scope.ServiceProvider.GetRequiredService<BeasDbContext>();

        // A non-relational provider has no catalog to read, so it gets an empty snapshot, which
        // behaves like "every table unknown".
        if (!context.Database.IsRelational())
        {
            return new Snapshot(new Dictionary<string, IReadOnlyDictionary<string, ColumnFacts>>());
        }

        try
        {
            var rows = await ReadRowsAsync(context);

            return Group(rows);
        }
        catch (DbException exception)
        {
            logger.LogWarning(exception,
                "Could not read the column catalog for tenant '{Tenant}'; falling back to the declared model constraints.",
                tenant);

            return new Snapshot(new Dictionary<string, IReadOnlyDictionary<string, ColumnFacts>>());
        }
    }

    private async Task<List<SchemaColumnRow>> ReadRowsAsync(BeasDbContext context)
    {
        var hana = tenantProvider.GetProvider() == "HANA";
        var rows = new List<SchemaColumnRow>();
        var connection = context.Database.GetDbConnection();
        // A connection already opened by the context is left open, so the context's own state is
        // not disturbed.
        var openedHere = connection.State != ConnectionState.Open;

        if (openedHere)
        {
            await connection.OpenAsync();
        }

        try
        {
            using var command = connection.CreateCommand();
            command.CommandText = hana ? HanaQuery : MssqlQuery;

            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                rows.Add(new SchemaColumnRow(
                    reader.GetString(0),
                    reader.GetString(1),
                    ReadInt(reader, 2),
                    ReadInt(reader, 3),
                    hana ? null : ReadInt(reader, 4),
                    hana ? reader.GetString(4) : null,
                    ReadNotNull(reader, 5, hana)));
            }
        }
        finally
        {
            if (openedHere)
            {
                await connection.CloseAsync();
            }
        }

        return rows;
    }

    private Snapshot Group(List<SchemaColumnRow> rows)
    {
        var hana = tenantProvider.GetProvider() == "HANA";
        var tables = new Dictionary<string, Dictionary<string, ColumnFacts>>(StringComparer.OrdinalIgnoreCase);

        foreach (var row in rows)
        {
            var facts = ToFacts(row, hana);

            // Rows with neither a positive length nor numeric facts carry nothing to check, so
            // their tables may not appear at all.
            if (facts.MaxLength == null && facts.Precision == null && facts.Scale == null)
            {
                continue;
            }

            if (!tables.TryGetValue(row.Table, out var columns))
            {
                columns = new Dictionary<string, ColumnFacts>(StringComparer.OrdinalIgnoreCase);
                tables[row.Table] = columns;
            }

            columns[row.Column] = facts;
        }

        return new Snapshot(tables.ToDictionary(
            table => table.Key,
            table => (IReadOnlyDictionary<string, ColumnFacts>)table.Value,
            StringComparer.OrdinalIgnoreCase));
    }

    private static ColumnFacts ToFacts(SchemaColumnRow row, bool hana)
    {
        // Zero, negative or null lengths become "no maximum"; on SQL Server -1 marks a MAX column,
        // so it is left unbounded.
        var maxLength = row.Length is > 0 ? row.Length : null;

        if (!hana)
        {
            return new ColumnFacts(maxLength, row.Precision, row.Scale, NotNull: row.NotNull);
        }

        // The HANA catalog reports a declared length for every type that has one, so text must be
        // recognised by its type before a length is trusted as a maximum length.
        if (HanaTextTypes.Contains(row.DataTypeName ?? string.Empty))
        {
            return new ColumnFacts(maxLength, null, null, NotNull: row.NotNull);
        }

        // For a decimal column the declared length is the precision, and the catalog's SCALE
        // (read into the row's Precision slot) is the scale.
        return new ColumnFacts(null, maxLength, row.Precision, NotNull: row.NotNull);
    }

    private static int? ReadInt(DbDataReader reader, int ordinal) =>
        reader.IsDBNull(ordinal) ? null : Convert.ToInt32(reader.GetValue(ordinal));

    private static bool ReadNotNull(DbDataReader reader, int ordinal, bool hana)
    {
        if (reader.IsDBNull(ordinal))
        {
            // A missing nullability flag is read as nullable, so no not-null rule is applied.
            return false;
        }

        var isNullable = reader.GetValue(ordinal).ToString() ?? string.Empty;

        // HANA reports IS_NULLABLE as TRUE/FALSE, SQL Server as YES/NO.
        return hana
            ? isNullable.Equals("FALSE", StringComparison.OrdinalIgnoreCase)
            : isNullable.Equals("NO", StringComparison.OrdinalIgnoreCase);
    }

    private sealed record Snapshot(IReadOnlyDictionary<string, IReadOnlyDictionary<string, ColumnFacts>> Tables);

    private sealed record SchemaColumnRow(string Table, string Column, int? Length, int? Precision,
        int? Scale, string? DataTypeName, bool NotNull);
}
