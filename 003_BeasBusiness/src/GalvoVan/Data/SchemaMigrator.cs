/*
 * Applies versioned SQL scripts to each tenant's database and reports how far that database has
 * got. Script files for the tenant's dialect (HANA or MSSQL) are read from the migrations
 * directory and sorted by version. They are then checked against a journal table that stores each
 * applied version with its checksum. EnsureMigratedAsync allows one run per tenant at a time and
 * records finished tenants in a process-wide set. It creates the journal if it is missing, skips
 * versions already journaled, and applies each remaining script in its own transaction. Drift and
 * duplicate-version messages are deduplicated through static sets that all instances share.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using BeasBusiness.Models.SchemaVersion;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Shared.Hana;
using BeasBusiness.Others.Tenant;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Data;

public class SchemaMigrator
{
    private readonly BeasDbContext db;
    private readonly TenantProvider tenant;
    private readonly ILogger<SchemaMigrator> log;

    /// <summary>
    /// Tenant IDs whose migrations completed in this process, shared by every instance, so later
    /// calls return before touching the database.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte> Migrated = new();
    /// <summary>
    /// One semaphore per tenant, never removed. Concurrent first calls for a tenant run migrations
    /// once, while different tenants do not block each other.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> Locks = new();

    /// Drift reporting is process wide: report each distinct drift once at Warning, the rest at Debug.
    private static readonly ConcurrentDictionary<string, byte> ReportedDrifts = new();

    /// Duplicate versions are reported once per version and file set, at Error.
    private static readonly ConcurrentDictionary<string, byte> ReportedDuplicates = new();

    /// <summary>
    /// Splits on lines holding only GO or --/, in any case and with optional whitespace. Multiline
    /// makes ^ and $ match at each line.
    /// </summary>
    private static readonly Regex MssqlBatchSeparator = new(@"^\s*(?:GO|--/)\s*$",
        RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// HANA scripts split only on --/ lines, and case does not matter here.
    /// </summary>
    private static readonly Regex HanaBatchSeparator = new(@"^\s*--/\s*$",
        RegexOptions.Multiline | RegexOptions.Compiled);

    /// <summary>
    /// Idempotent: creates the journal only when absent. VERSION is the primary key, so each
    /// version can be journaled once.
    /// </summary>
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
    /// HANA counterpart, which checks SYS.TABLES in the current schema and creates the table
    /// through dynamic EXEC. The doubled quotes are verbatim-string escapes for ordinary double
    /// quotes.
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
    /// CurrentVersion is the highest journaled version in ordinal order, or null when the journal
    /// is empty or unreadable.
    /// </summary>
    public record SchemaStatus(string? CurrentVersion, int PendingCount);

    public SchemaMigrator(BeasDbContext db, TenantProvider tenant, ILogger<SchemaMigrator> log)
    {
        this.db = db;
        this.tenant = tenant;
        this.log = log;
    }

    public async Task<SchemaStatus> GetStatusAsync(CancellationToken ct = default)
    {
        if (!db.Database.IsRelational())
            return new SchemaStatus(null, 0);

        var dialect = NormalizeDialect(tenant.GetProvider());
        // The replaced token is the one used for every later database call in this method.
        ct = HanaCancellation.ForCommand(dialect, ct);
        var migrations = LoadMigrationFiles(dialect);
        var applied = await TryGetAppliedVersionsAsync(ct);
        // Reading status never creates the journal. If it cannot be read, every script found
        // counts as pending.
        if (applied == null) 
            return new SchemaStatus(null, migrations.Count);
        // Example: with files V001 to V005 and a journal holding V001 to V003, current is V003 and
        // pending is 2.
        var current = applied.OrderByDescending(v => v, StringComparer.Ordinal).FirstOrDefault();
        var pending = migrations.Count(m => !applied.Contains(m.Version));
        return new SchemaStatus(current, pending);
    }

    /// Runs at most once per tenant per process, and only once the tenant is known.
    public async Task EnsureMigratedAsync(CancellationToken ct = default)
    {
        if (!db.Database.IsRelational())
            return;

        var tenantId = tenant.GetTenantId();
        if (string.IsNullOrEmpty(tenantId))
            return;

        // Lock-free fast path for tenants already done.
        if (Migrated.ContainsKey(tenantId))
            return;

        var sem = Locks.GetOrAdd(tenantId, _ => new SemaphoreSlim(1, 1));
        await sem.WaitAsync(ct);
        try
        {
            // Checked again under the lock, because another caller may have finished migrating
            // while this one waited.
            if (Migrated.ContainsKey(tenantId))
                return;
            await RunMigrationsAsync(ct);
            // Added only after success, so if RunMigrationsAsync throws, the next call retries.
            Migrated.TryAdd(tenantId, 0);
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
        // The journal must exist before SchemaVersions is queried below.
        await EnsureJournalTableAsync(dialect, ct);

        var pending = LoadMigrationFiles(dialect);

        // Version to stored checksum. A null or empty stored checksum skips the drift check.
        var applied = (await db.SchemaVersions
            .AsNoTracking()
            .Select(s => new { s.Version, s.Checksum })
            .ToDictionaryAsync(x => x.Version, x => x.Checksum, ct));

        foreach (var m in pending)
        {
            // A journaled version never re-runs, even when its script has changed; a mismatch is
            // only logged.
            if (applied.TryGetValue(m.Version, out var storedChecksum))
            {
                if (!string.IsNullOrEmpty(storedChecksum) && storedChecksum != m.Checksum)
                    LogChecksumDrift(m, storedChecksum);
                continue;
            }

            await ApplyMigrationAsync(m, dialect, ct);
            // Recording the version locally means a later file with the same version is skipped.
            // Because files are sorted by name within a version, only the first name runs.
            applied[m.Version] = m.Checksum;
        }
    }

    private void LogChecksumDrift(MigrationFile m, string storedChecksum)
    {
        var tenant = this.tenant.GetTenantId();
        if (IsFirstDriftReport(m.Version, storedChecksum, m.Checksum))
            log.LogWarning(
                "Schema migration {Version} ({Name}) checksum drift in {Tenant}: stored={Stored} current={Current}. The migration was applied from a different script; it will not re-run. Other databases with the same drift are logged at Debug.",
                m.Version, m.Name, tenant, storedChecksum, m.Checksum);
        else
            log.LogDebug(
                "Schema migration {Version} ({Name}) checksum drift in {Tenant}: stored={Stored} current={Current}",
                m.Version, m.Name, tenant, storedChecksum, m.Checksum);
    }

    /// <summary>
    /// TryAdd succeeds only the first time this version and checksum pair is seen. Other tenants
    /// with the same drift therefore log at Debug.
    /// </summary>
    internal static bool IsFirstDriftReport(string version, string storedChecksum, string currentChecksum)
        => ReportedDrifts.TryAdd($"{version}|{storedChecksum}|{currentChecksum}", 0);

    private async Task ApplyMigrationAsync(MigrationFile m, string dialect, CancellationToken ct)
    {
        // Blank pieces, such as text after a trailing separator, are dropped rather than sent to
        // the database.
        var batches = SplitBatches(m.Sql, dialect)
            .Where(b => !string.IsNullOrWhiteSpace(b))
            .ToList();

        var sw = System.Diagnostics.Stopwatch.StartNew();
        // Auditing stays suppressed until the method returns and the scope is disposed.
        using var audit = AuditInterceptor.Suppress();

        // The batches and the journal row share one transaction, and the commit happens only after
        // the journal row is saved.
        var tx = await db.Database.BeginTransactionAsync(ct);
        try
        {
            foreach (var sql in batches)
                await db.Database.ExecuteSqlRawAsync(sql, ct);
            db.SchemaVersions.Add(new SchemaVersionDB
            {
                Version = m.Version,
                Name = m.Name,
                AppliedAt = DateTime.UtcNow,
                Checksum = m.Checksum,
                ExecutionMs = (int)sw.ElapsedMilliseconds
            });
            await db.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);
            log.LogInformation("Applied schema migration {Version} ({Name}) in {Ms} ms", m.Version, m.Name, sw.ElapsedMilliseconds);
        }
        catch (Exception ex)
        {
            // Rolls back and rethrows, so the remaining scripts are not attempted and the tenant
            // is not marked as migrated.
            await tx.RollbackAsync(ct);
            log.LogError(ex, "Failed to apply schema migration {Version} ({Name})", m.Version, m.Name);
            throw;
        }
        finally
        {
            await tx.DisposeAsync();
        }
    }

    private async Task EnsureJournalTableAsync(string dialect, CancellationToken ct)
    {
        // The dialect is always "HANA" or "MSSQL" here, as produced by NormalizeDialect.
        var sql = dialect == "HANA" ? HanaJournalDdl : MssqlJournalDdl;
        await db.Database.ExecuteSqlRawAsync(sql, ct);
    }

    /// Returns null when the journal cannot be read.
    private async Task<HashSet<string>?> TryGetAppliedVersionsAsync(CancellationToken ct)
    {
        try
        {
            // Any failure, such as a missing table, becomes null instead of an exception.
            return new HashSet<string>(await db.SchemaVersions.AsNoTracking().Select(v => v.Version).ToListAsync(ct));
        }
        catch
        {
            return null;
        }
    }

    /// Only HANA selects the HANA layout; everything else is MSSQL.
    private static string NormalizeDialect(string? provider)
        => string.Equals(provider, "HANA", StringComparison.OrdinalIgnoreCase)
            ? "HANA"
            : "MSSQL";

    /// <summary>
    /// Returns an empty list when the directory is absent, so nothing is pending or applied. The
    /// glob preselects files, and TryFromPath drops names that do not fit its pattern.
    /// </summary>
    private List<MigrationFile> LoadMigrationFiles(string dialect)
    {
        var suffix = dialect == "HANA" ? ".hana.sql" : ".mssql.sql";
        var directory = ServerLayout.MigrationsDirectory;
        if (!Directory.Exists(directory))
            return [];

        var list = Directory
            .EnumerateFiles(directory, "V*" + suffix, SearchOption.TopDirectoryOnly)
            .Select(MigrationFile.TryFromPath)
            .Where(m => m is not null)
            .Select(m => m!)
            .OrderBy(m => m.Version, StringComparer.Ordinal)
            .ThenBy(m => m.Name, StringComparer.Ordinal)
            .ToList();

        LogDuplicateVersions(list);
        return list;
    }

    private void LogDuplicateVersions(List<MigrationFile> migrations)
    {
        var duplicates = migrations
            .GroupBy(m => m.Version, StringComparer.Ordinal)
            .Where(group => group.Count() > 1);

        foreach (var group in duplicates)
        {
            var names = string.Join(", ", group.Select(m => m.Name));
            // The key includes the file names, so a different set of files sharing the same
            // version is reported again.
            if (ReportedDuplicates.TryAdd(group.Key + "|" + names, 0))
                log.LogError(
                    "Schema migrations share version {Version} ({Names}) in {Folder}. Only one runs; delete the file an earlier install left behind, or renumber one.",
                    group.Key, names, ServerLayout.MigrationsDirectory);
        }
    }

    /// <summary>
    /// Regex.Split leaves the separator lines out of the batches.
    /// </summary>
    private static IEnumerable<string> SplitBatches(string sql, string dialect) =>
        (dialect == "HANA" ? HanaBatchSeparator : MssqlBatchSeparator).Split(sql);
}

/// One migration file. The SQL has every "\r\n" replaced by "\n", and the checksum is the SHA-256 of that text.
internal sealed record MigrationFile(string Version, string Name, string Sql, string Checksum)
{
    /// <summary>
    /// Example: "V005__add_index.mssql.sql" gives version V005 and name add_index. The digits must
    /// number at least three, and the name stops at the first dot.
    /// </summary>
    private static readonly Regex FileNamePattern = new(
        @"^V(\d{3,})__([^.]+)\.(?:mssql|hana)\.sql$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public static MigrationFile? TryFromPath(string path)
    {
        var fileName = Path.GetFileName(path);
        var match = FileNamePattern.Match(fileName);
        if (!match.Success)
            return null;

        var version = "V" + match.Groups[1].Value;
        var name = match.Groups[2].Value;
        // Line endings are normalized so that CRLF and LF copies of a script produce the same
        // checksum.
        var content = File.ReadAllText(path).Replace("\r\n", "\n");
        var checksum = ComputeSha256(content);
        return new MigrationFile(version, name, content, checksum);
    }

    private static string ComputeSha256(string content)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(content))).ToLowerInvariant();
}
