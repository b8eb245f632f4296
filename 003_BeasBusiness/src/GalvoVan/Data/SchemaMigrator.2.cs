/*
 * Applies versioned SQL files from a Migrations folder beside the application to the current
 * tenant's database and records each one in the BEASWEB_SCHEMA_VERSION journal table.
 * EnsureMigratedAsync checks a static per-tenant set, takes a per-tenant semaphore and checks
 * again before calling RunMigrationsAsync. That method creates the journal if needed, loads the
 * files for the dialect in version order, skips versions already recorded and applies each
 * remaining file in its own transaction. GetStatusAsync reads the same journal and files without
 * changing anything. Both static dictionaries are shared by all instances in the process, so a
 * migrated tenant is not checked again until restart.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using BeasBusiness.Models.SchemaVersion;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Shared.Hana;
using BeasBusiness.Others.Tenant;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Data;

/// <summary>
/// Applies pending SQL schema migrations from <c>Migrations/V{NNN}__{Name}.{dialect}.sql</c>
/// for the active SAP database dialect. Per-DB (SAP) — runs once per process per tenant.
/// </summary>
public class SchemaMigrator
{
    /// <summary>
    /// Tenant ids whose migration run finished without throwing, used as a concurrent set; the byte
    /// value is ignored and entries are never removed.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte> Migrated = new();
    /// <summary>
    /// One semaphore per tenant id, created on first use and kept for the process lifetime, so one
    /// tenant's runs are serialized while different tenants can migrate in parallel.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> Locks = new();

    /// <summary>
    /// Matches a line holding only GO (any case) or --/ plus optional whitespace; Multiline anchors
    /// ^ and $ to each line, so "CREATE ...\nGO\nINSERT ..." splits into two batches.
    /// </summary>
    private static readonly Regex MssqlBatchSeparator = new(
        @"^\s*(?:GO|--/)\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
    /// <summary>
    /// HANA scripts only use the --/ marker on a line of its own.
    /// </summary>
    private static readonly Regex HanaBatchSeparator = new(
        @"^\s*--/\s*$",
        RegexOptions.Multiline | RegexOptions.Compiled);

    // ──────────────────────────────────────────────────────────────────────────
    // Journal DDL — applied on first use; tenant-agnostic.
    // ──────────────────────────────────────────────────────────────────────────

    private const string MssqlJournalDdl = @"
IF NOT EXISTS (SELECT 1 FROM sys.tables WHERE name = 'BEASWEB_SCHEMA_VERSION')
BEGIN
    CREATE TABLE [BEASWEB_SCHEMA_VERSION] (
        [VERSION]      NVARCHAR(20)  NOT NULL,
        [NAME]         NVARCHAR(200) NULL,
        [APPLIED_AT]   DATETIME2     NOT NULL,
        [CHECKSUM]     NVARCHAR(64)  NULL,
        [EXECUTION_MS] INT           NOT NULL,
        CONSTRAINT [PK_BEASWEB_SCHEMA_VERSION] PRIMARY KEY ([VERSION])
    );
END";

    /// <summary>
    /// An anonymous block counts the table in the current schema and creates it through dynamic
    /// EXEC only when the count is zero; the doubled quotes are verbatim-string escapes that
    /// produce quoted identifiers.
    /// </summary>
    private const string HanaJournalDdl = @"
DO BEGIN
    DECLARE table_count INT;
    SELECT COUNT(*) INTO table_count FROM SYS.TABLES
        WHERE SCHEMA_NAME = CURRENT_SCHEMA AND TABLE_NAME = 'BEASWEB_SCHEMA_VERSION';
    IF :table_count = 0 THEN
        EXEC '
            CREATE COLUMN TABLE ""BEASWEB_SCHEMA_VERSION"" (
                ""VERSION""      NVARCHAR(20)  NOT NULL,
                ""NAME""         NVARCHAR(200) NULL,
                ""APPLIED_AT""   TIMESTAMP     NOT NULL,
                ""CHECKSUM""     NVARCHAR(64)  NULL,
                ""EXECUTION_MS"" INTEGER       NOT NULL,
                PRIMARY KEY (""VERSION"")
            )';
    END IF;
END";

    /// <summary>
    /// CurrentVersion is null when the provider is not relational, the journal cannot be read, or
    /// it has no rows.
    /// </summary>
    public record SchemaStatus(string? CurrentVersion, int PendingCount);

    private readonly BeasDbContext db;
    private readonly TenantProvider tenant;
    private readonly ILogger<SchemaMigrator> log;

    public SchemaMigrator(BeasDbContext db, TenantProvider tenant, ILogger<SchemaMigrator> log)
    {
        this.db = db;
        this.tenant = tenant;
        this.log = log;
    }

    /// <summary>Returns the highest applied migration version and the number of pending ones.</summary>
    public async Task<SchemaStatus> GetStatusAsync(CancellationToken ct = default)
    {
        // A non-relational provider has no SQL to run, so it reports nothing applied and nothing
        // pending.
        if (!db.Database.IsRelational())
        {
            return new SchemaStatus(null, 0);
        }
        var dialect = NormalizeDialect(tenant.GetProvider());
        ct = HanaCancellation.ForCommand(dialect, ct);

        var migrations = LoadMigrationFiles(dialect);
        var applied = await TryGetAppliedVersionsAsync(ct);
        // An unreadable journal means every file on disk counts as pending.
        if (applied is null)
        {
            return new SchemaStatus(null, migrations.Count);
        }
        // Ordinal descending order picks the highest version string, for example V010 over V009.
        var current = applied.OrderByDescending(v => v, StringComparer.Ordinal).FirstOrDefault();
        // Only files missing from the journal are counted; journal rows with no matching file are
        // ignored.
        var pending = migrations.Count(m => !applied.Contains(m.Version));
        return new SchemaStatus(current, pending);
    }

    /// <summary>
    /// Idempotent: applies any pending <c>V%__*.{dialect}.sql</c> in ordinal order.
    /// Safe to call on every request — runs at most once per tenant per process.
    /// </summary>
    public async Task EnsureMigratedAsync(CancellationToken ct = default)
    {
        if (!db.Database.IsRelational())
        {
            return;
        }
        var dbKey = tenant.GetTenantId();
        if (string.IsNullOrEmpty(dbKey))
        {
            return;
        }
        // Fast path without locking for tenants already migrated in this process.
        if (Migrated.ContainsKey(dbKey))
        {
            return;
        }

        var sem = Locks.GetOrAdd(dbKey, _ => new SemaphoreSlim(1, 1));
        await sem.WaitAsync(ct);
        try
        {
            // Checked again under the lock because another caller may have finished while this one
            // waited.
            if (Migrated.ContainsKey(dbKey))
            {
                return;
            }
            await RunMigrationsAsync(ct);
            // The tenant is marked only after a successful run; if RunMigrationsAsync throws, the
            // next call retries.
            Migrated.TryAdd(dbKey, 0);
        }
        finally
        {
            sem.Release();
        }
    }

    private async Task RunMigrationsAsync(CancellationToken ct)
    {
        var dialect = NormalizeDialect(tenant.GetProvider());
        ct = HanaCancellation.ForCommand(dialect, ct);

        // The journal must exist before the SchemaVersions query below, or that query fails on a
        // fresh database.
        await EnsureJournalTableAsync(dialect, ct);

        var migrations = LoadMigrationFiles(dialect);
        var appliedRows = await db.SchemaVersions
            .AsNoTracking()
            .Select(s => new { s.Version, s.Checksum })
            .ToDictionaryAsync(s => s.Version, s => s.Checksum, ct);

        foreach (var m in migrations)
        {
            if (appliedRows.TryGetValue(m.Version, out var stored))
            {
                // Empty stored checksums are not compared, and drift is only logged; the file is
                // never applied again.
                if (!string.IsNullOrEmpty(stored) && stored != m.Checksum)
                {
                    log.LogWarning(
                        "Schema migration {Version} ({Name}) checksum drift: stored={Stored} current={Current}",
                        m.Version, m.Name, stored, m.Checksum);
                }
                continue;
            }
            await ApplyMigrationAsync(m, dialect, ct);
            // Recording the version here means a second file with the same number, such as V001__a
            // and V001__b, is treated as applied and skipped.
            appliedRows[m.Version] = m.Checksum;
        }
    }

    private async Task ApplyMigrationAsync(MigrationFile m, string dialect, CancellationToken ct)
    {
        // Whitespace-only pieces, such as text after a final GO, are dropped so no empty command
        // is sent.
        var batches = SplitBatches(m.Sql, dialect).Where(b => !string.IsNullOrWhiteSpace(b)).ToList();
        var sw = Stopwatch.StartNew();

        using var _auditGuard = AuditInterceptor.Suppress();

        // All batches and the journal row share one transaction, so a failing batch leaves no
        // journal entry and the file is retried on the next run.
        await using var tx = await db.Database.BeginTransactionAsync(ct);
        try
        {
            foreach (var batch in batches)
            {
                await db.Database.ExecuteSqlRawAsync(batch, ct);
            }
            db.SchemaVersions.Add(new SchemaVersionDB
            {
                Version = m.Version,
                Name = m.Name,
                AppliedAt = DateTime.UtcNow,
                Checksum = m.Checksum,
                ExecutionMs = (int)sw.ElapsedMilliseconds,
            });
            await db.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);
            log.LogInformation("Applied schema migration {Version} ({Name}) in {Ms} ms",
                m.Version, m.Name, sw.ElapsedMilliseconds);
        }
        catch (Exception ex)
        {
            // Rethrowing stops the loop and keeps the tenant unmarked; migrations committed
            // earlier in the same run stay applied.
            await tx.RollbackAsync(ct);
            log.LogError(ex, "Failed to apply schema migration {Version} ({Name})", m.Version, m.Name);
            throw;
        }
    }

    private async Task EnsureJournalTableAsync(string dialect, CancellationToken ct)
    {
        // The dialect is already normalized, so anything other than HANA gets the SQL Server DDL.
        var sql = dialect == BeasDbProviders.HANA ? HanaJournalDdl : MssqlJournalDdl;
        await db.Database.ExecuteSqlRawAsync(sql, ct);
    }

    /// <remarks>
    /// Returns null if the journal table can't be read — typically because the per-DB
    /// schema hasn't been provisioned yet. Callers treat this as "nothing applied" and let the
    /// migration runner create the journal before reading rows.
    /// </remarks>
    private async Task<HashSet<string>?> TryGetAppliedVersionsAsync(CancellationToken ct)
    {
        try
        {
            var rows = await db.SchemaVersions.AsNoTracking().Select(s => s.Version).ToListAsync(ct);
            return new HashSet<string>(rows);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Case-insensitive match on HANA; any other value, null included, is treated as SQL Server.
    /// </summary>
    private static string NormalizeDialect(string provider) =>
        string.Equals(provider, BeasDbProviders.HANA, StringComparison.OrdinalIgnoreCase)
            ? BeasDbProviders.HANA
            : BeasDbProviders.MSSQL;

    private static List<MigrationFile> LoadMigrationFiles(string dialect)
    {
        var suffix = dialect == BeasDbProviders.HANA ? ".hana.sql" : ".mssql.sql";
        var dir = Path.Combine(AppContext.BaseDirectory, "Migrations");
        if (!Directory.Exists(dir))
        {
            return new List<MigrationFile>();
        }
        // Names the regex rejects, such as V1__x.mssql.sql with fewer than three digits, are
        // dropped silently; ordinal sorting puts V002 before V010.
        return Directory.EnumerateFiles(dir, "V*" + suffix, SearchOption.TopDirectoryOnly)
            .Select(MigrationFile.TryFromPath)
            .Where(m => m is not null)
            .Select(m => m!)
            .OrderBy(m => m.Version, StringComparer.Ordinal)
            .ToList();
    }

    private static IEnumerable<string> SplitBatches(string sql, string dialect)
    {
        var separator = dialect == BeasDbProviders.HANA
            ? HanaBatchSeparator
            : MssqlBatchSeparator;
        // The separator group is non-capturing, so Split returns only the text between separators,
        // not the GO or --/ lines themselves.
        return separator.Split(sql);
    }
}

/// <summary>A migration file discovered on disk: <c>V{NNN}__{Name}.{mssql|hana}.sql</c>.</summary>
internal sealed record MigrationFile(string Version, string Name, string Sql, string Checksum)
{
    /// <summary>
    /// Group 1 is the digits and group 2 is a name without dots: "V012__AddIndex.hana.sql" gives
    /// Version "V012" and Name "AddIndex".
    /// </summary>
    private static readonly Regex FileNamePattern = new(
        @"^V(\d{3,})__([^.]+)\.(?:mssql|hana)\.sql$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public static MigrationFile? TryFromPath(string path)
    {
        var fileName = Path.GetFileName(path);
        var match = FileNamePattern.Match(fileName);
        if (!match.Success)
        {
            return null;
        }
        var version = "V" + match.Groups[1].Value;
        var name = match.Groups[2].Value;
        // Line endings are normalized before hashing, so the same script gives the same checksum
        // with CRLF or LF.
        var sql = File.ReadAllText(path).Replace("\r\n", "\n");
        var checksum = ComputeSha256(sql);
        return new MigrationFile(version, name, sql, checksum);
    }

    private static string ComputeSha256(string content)
    {
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(content));
        // 32 hash bytes become 64 lowercase hex characters, which fits the NVARCHAR(64) CHECKSUM
        // column.
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }
}
