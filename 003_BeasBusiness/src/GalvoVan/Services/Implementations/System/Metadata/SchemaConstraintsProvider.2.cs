/*
 * Reads column length, precision, scale and nullability from the database catalog and serves them
 * per table. Results are cached process-wide per provider and tenant pair, and each pair's catalog
 * is read at most once. GetColumnFactsAsync starts or joins that read and waits a short budget; if
 * the read is still running, it returns null while the read keeps going for later callers. The
 * read runs in its own DI scope bound to the caller's tenant, picks an SQL Server or HANA catalog
 * query, turns the rows into ColumnFacts and groups them by table. Catalog errors are logged and
 * produce an empty snapshot.
 */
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

public sealed class SchemaConstraintsProvider: ISchemaConstraintsProvider
{
    private static readonly TimeSpan FirstReadBudget = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Lazy makes concurrent GetOrAdd calls share one read: GetOrAdd may build more than one Lazy,
    /// but only the stored one ever has its Value started.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Lazy<Task<Snapshot>>> Cache = new();

    private static readonly HashSet<string> HanaTextTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "NVARCHAR", "VARCHAR", "CHAR", "NCHAR", "ALPHANUM", "SHORTTEXT"
    };

    private const string MssqlQuery = """
                                      SELECT TABLE_NAME, COLUMN_NAME, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, IS_NULLABLE
                                      FROM INFORMATION_SCHEMA.COLUMNS
                                      WHERE CHARACTER_MAXIMUM_LENGTH IS NOT NULL OR NUMERIC_PRECISION IS NOT NULL
                                      """;

    private const string HanaQuery = """
                                     SELECT TABLE_NAME, COLUMN_NAME, LENGTH, SCALE, DATA_TYPE_NAME, IS_NULLABLE
                                     FROM SYS.TABLE_COLUMNS
                                     WHERE SCHEMA_NAME = CURRENT_SCHEMA
                                       AND DATA_TYPE_NAME IN ('NVARCHAR', 'VARCHAR', 'CHAR', 'NCHAR', 'ALPHANUM', 'SHORTTEXT',
                                                              'DECIMAL', 'SMALLDECIMAL')
                                     """;

    private IServiceScopeFactory scopeFactory;

    private TenantProvider tenantProvider;

    private ILogger<SchemaConstraintsProvider> logger;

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

        var readSchema = GetSnapshotAsync();

        // If the token is cancelled, the delay task finishes first, so cancellation also gives
        // null rather than an exception. The schema read is not cancelled and still fills the
        // cache.
        if (await Task.WhenAny(readSchema, Task.Delay(FirstReadBudget, cancellationToken)) != readSchema)
        {
            return null;
        }

        var snapshot = await readSchema;

        // Table lookup ignores case. A table with no qualifying columns is absent and gives null.
        return snapshot.Tables.GetValueOrDefault(table);
    }

    private Task<Snapshot> GetSnapshotAsync()
    {
        var tenant = tenantProvider.GetTenantId();

        // The key joins provider and tenant, for example "HANA|T1", so tenants on different
        // providers never share a snapshot.
        var key = tenantProvider.GetProvider() + "|" + tenant;

        return Cache.GetOrAdd(key, _ => new Lazy<Task<Snapshot>>(() => ReadSchemaAsync(tenant))).Value;
    }

    private async Task<Snapshot> ReadSchemaAsync(string tenant)
    {
        // A separate scope lets the read outlive the request that started it. Setting the override
        // on that scope's TenantProvider makes the DbContext connect to the tenant captured at
        // call time.
        using var scope = scopeFactory.CreateScope();

        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(tenant);

        var context = scope.ServiceProvider.GetRequiredService<BeasDbContext>();

        if (!context.Database.IsRelational())
        {
            // For a provider that is not relational, the result is an empty snapshot, so every
            // lookup returns null.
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

            // The empty snapshot is cached like a real one, so this provider and tenant pair is
            // not read again in this process.
            return new Snapshot(new Dictionary<string, IReadOnlyDictionary<string, ColumnFacts>>());
        }
    }
    private async Task<List<SchemaColumnRow>> ReadRowsAsync(BeasDbContext context)
    {
        var hana = tenantProvider.GetProvider() == "HANA";

        var rows = new List<SchemaColumnRow>();

        var connection = context.Database.GetDbConnection();

        // The connection is opened and closed only when it was not already open, which leaves a
        // connection that EF Core holds open as it was.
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
                // For HANA, ordinal 3 is the SCALE column, so Precision holds the scale here and
                // Scale stays null. ToFacts moves both into their proper places.
                rows.Add(new SchemaColumnRow(
                    Table: reader.GetString(0),
                    Column: reader.GetString(1),
                    Length: ReadInt(reader, 2),
                    Precision: ReadInt(reader, 3),
                    Scale: hana? null: ReadInt(reader, 4),
                    DataTypeName: hana ? reader.GetString(4) : null,
                    NotNull: ReadNotNull(reader, 5, hana)));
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

            // Columns with no length, precision or scale are skipped; an SQL Server nvarchar(max)
            // column reports length -1, which ToFacts turns into null.
            if (facts.MaxLength is null && facts.Precision is null && facts.Scale is null)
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

        // Both table and column lookups ignore case in the published snapshot.
        return new Snapshot(tables.ToDictionary(static t => t.Key,
            static t => (IReadOnlyDictionary<string, ColumnFacts>)t.Value, StringComparer.OrdinalIgnoreCase));
    }
    private static ColumnFacts ToFacts(SchemaColumnRow row, bool hana)
    {
        // Zero or negative lengths become null; SQL Server reports -1 for max-size types.
        var length = row.Length > 0 ? row.Length : null;

        if (!hana)
        {
            return new ColumnFacts(length, row.Precision, row.Scale, row.NotNull);
        }

        if (!HanaTextTypes.Contains(row.DataTypeName ?? string.Empty))
        {
            // HANA numeric types report precision in LENGTH, so here length becomes Precision and
            // row.Precision, which holds SCALE, becomes Scale. For DECIMAL(10,2), that gives
            // precision 10 and scale 2.
            return new ColumnFacts(null, length, row.Precision, row.NotNull);
        }

        // HANA text types keep only the length; their SCALE value is dropped.
        return new ColumnFacts(length, null, null, row.NotNull);
    }

    private static int? ReadInt(DbDataReader reader, int ordinal)
    {
        // Convert.ToInt32 accepts the different numeric CLR types that each provider returns for
        // these catalog columns.
        return reader.IsDBNull(ordinal) ? null : Convert.ToInt32(reader.GetValue(ordinal));
    }

    private static bool ReadNotNull(DbDataReader reader, int ordinal, bool hana)
    {
        // A null flag counts as nullable.
        if (reader.IsDBNull(ordinal))
        {
            return false;
        }

        var value = reader.GetValue(ordinal).ToString() ?? string.Empty;

        // IS_NULLABLE is "NO" or "YES" on SQL Server and "FALSE" or "TRUE" on HANA; only the
        // negative value marks a column as not-null.
        return hana
            ? value.Equals("FALSE", StringComparison.OrdinalIgnoreCase)
            : value.Equals("NO", StringComparison.OrdinalIgnoreCase);
    }

    private sealed record Snapshot(IReadOnlyDictionary<string, IReadOnlyDictionary<string, ColumnFacts>> Tables);

    private sealed record SchemaColumnRow(string Table, string Column, int? Length, int? Precision, int? Scale,
        string? DataTypeName,
        bool NotNull);
}
