using System.Data.Common;
using BeasBusiness.Data;
using BeasBusiness.Models.Analytics;
using BeasBusiness.Models.ErrorLog;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Telemetry;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.System.Auth;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.Extensions.Options;

namespace BeasBusiness.Services.Implementations.Views.Analytics;

public class AnalyticsSyncOrchestrator(
    IServiceScopeFactory scopeFactory,
    ILogger<AnalyticsSyncOrchestrator> logger,
    TelemetryCollectorClient collector,
    AnalyticsAggregationOrchestrator aggregationOrchestrator,
    IOptions<AnalyticsSettings> settings,
    IOptions<BeasDbOptions> dbOptions)
{
    // HTTP 409 — sending is disabled or misconfigured.
    private const int ConflictStatusCode = 409;
    // Each day carries a breakdown query, so one export holds a bounded number of days.
    private const int MaxDaysPerExport = 60;
    // Cap a single error export so a noisy period cannot build a huge body.
    private const int MaxErrorsPerExport = 500;

    private readonly AnalyticsSettings settings = settings.Value;
    private readonly string dbProvider = dbOptions.Value.Provider;

    // One run at a time: a manual run triggered while another run is already sending would
    // upload the same rows twice, because rows are only marked synced after the collector accepts them.
    private readonly SemaphoreSlim runLock = new(1, 1);

    /// <summary>
    /// Manual "send now" trigger: aggregates all tenants first, so current figures are sent
    /// rather than whatever was last aggregated.
    /// </summary>
    public async Task<AnalyticsSyncResultDto> SyncNowAsync(CancellationToken cancellationToken)
    {
        if (!settings.Enabled || !settings.Sync.Enabled)
        {
            throw new RenrizaOperationException("Sending usage analytics is disabled (Analytics:Sync:Enabled).",
                statusCode: ConflictStatusCode);
        }

        if (!settings.Sync.IsConfigured())
        {
            throw new RenrizaOperationException(
                "Sending usage analytics is not configured: CollectorUrl, TokenUrl, ClientId and ClientSecret are required.",
                statusCode: ConflictStatusCode);
        }

        // Aggregation runs outside the run lock; only the sending half is serialized.
        await aggregationOrchestrator.AggregateAllTenantsAsync(cancellationToken);
        return await SyncAllTenantsAsync(cancellationToken);
    }

    /// <summary>
    /// Sends every unsynced day, error and the installation fact to the collector, tenant by tenant.
    /// </summary>
    public async Task<AnalyticsSyncResultDto> SyncAllTenantsAsync(CancellationToken cancellationToken)
    {
        // Waiting honours cancellation; a cancelled wait throws before the try, so Release is
        // never called for a lock that was not taken.
        await runLock.WaitAsync(cancellationToken);
        try
        {
            return await SyncTenantsAsync(cancellationToken);
        }
        finally
        {
            runLock.Release();
        }
    }

    private async Task<AnalyticsSyncResultDto> SyncTenantsAsync(CancellationToken cancellationToken)
    {
        var result = new AnalyticsSyncResultDto();

        var companyDbs = await GetCompanyDatabasesAsync(cancellationToken);
        // Taken once per run, so every tenant's installation fact carries the same timestamp.
        var runStartedUtc = DateTime.UtcNow;
        foreach (var companyDb in companyDbs)
        {
            // A failing tenant is counted and logged, and the loop moves on; one broken company
            // database never stops the others.
            try
            {
                var outcome = await SyncTenantAsync(companyDb, runStartedUtc, cancellationToken);
                Tally(result, outcome);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Shutdown, not a failed tenant: every unsent row stays unsynced and is retried later.
                throw;
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Analytics sync failed for tenant {Tenant}.", companyDb);
                Tally(result, TenantSyncOutcome.Failed(ex.Message));
            }
        }

        return result;
    }

    /// <summary>
    /// DaysSent and ErrorsSent are summed for every status, so a failed tenant still adds the
    /// batches it delivered before failing.
    /// </summary>
    private static void Tally(AnalyticsSyncResultDto result, TenantSyncOutcome outcome)
    {
        result.DaysSent += outcome.DaysSent;
        result.ErrorsSent += outcome.ErrorsSent;
        switch (outcome.Status)
        {
            case TenantSyncStatus.Sent:
                result.TenantsSent++;
                break;
            case TenantSyncStatus.NoCustomerIdentifier:
                result.TenantsWithoutCustomerIdentifier++;
                break;
            case TenantSyncStatus.Failed:
                result.TenantsFailed++;
                // Only the most recent failure survives; earlier tenant errors appear in the log
                // alone.
                result.LastError = outcome.Error;
                break;
        }
    }

    private async Task<List<string>> GetCompanyDatabasesAsync(CancellationToken cancellationToken)
    {
        using var scope = scopeFactory.CreateScope();
        var authRepository = scope.ServiceProvider.GetRequiredService<IAuthRepository>();

        var companyDbs = await authRepository.GetCompanyDatabasesAsync(cancellationToken);
        // Null or empty names are dropped, since no tenant override can be set for them.
        return companyDbs.Where(companyDb => !string.IsNullOrEmpty(companyDb)).ToList();
    }

    /// <summary>
    /// Unsynced days go out first, then unsynced errors, then the installation fact. Each day
    /// travels with its usage breakdown. Days and errors are marked synced only after the collector
    /// accepts their batch; a failed export stops the tenant and leaves the remaining rows unsynced,
    /// so they are retried on the next run.
    /// </summary>
    private async Task<TenantSyncOutcome> SyncTenantAsync(string companyDb, DateTime runStartedUtc,
        CancellationToken cancellationToken)
    {
        using var tenantScope = scopeFactory.CreateScope();

        var tenantProvider = tenantScope.ServiceProvider.GetRequiredService<TenantProvider>();
        // Must be set before any tenant repository is resolved from this scope, so they all target
        // this company database.
        tenantProvider.SetTenantOverride(companyDb);

        var customerIdentifier = await FindCustomerIdentifierAsync(tenantScope, companyDb, cancellationToken);
        // Checked before migration, so a tenant without an identifier is skipped without its
        // schema being touched.
        if (customerIdentifier is null)
        {
            logger.LogDebug("Analytics sync skipped for tenant {Tenant}: no CustomerIdentifier.", companyDb);
            return TenantSyncOutcome.NoCustomerIdentifier;
        }

        // Runs before the repositories are read, so the sync columns they query exist.
        await tenantScope.ServiceProvider.GetRequiredService<SchemaMigrator>()
            .EnsureMigratedAsync(cancellationToken);

        var tenant = new TelemetryTenant(customerIdentifier, companyDb, dbProvider);

        // Order is days, errors, installation; the first failure ends the tenant and later stages
        // are not attempted on this run.
        var days = await SendDailyAnalyticsAsync(tenantScope, tenant, cancellationToken);
        if (days.Error is not null)
        {
            return await FailAsync(tenantScope, companyDb, days.Error, days.Sent, errorsSent: 0);
        }

        var errors = await SendErrorsAsync(tenantScope, tenant, cancellationToken);
        if (errors.Error is not null)
        {
            return await FailAsync(tenantScope, companyDb, errors.Error, days.Sent, errors.Sent);
        }

        var installationError = await SendInstallationAsync(tenantScope, tenant, runStartedUtc, cancellationToken);
        if (installationError is not null)
        {
            return await FailAsync(tenantScope, companyDb, installationError, days.Sent, errors.Sent);
        }

        logger.LogInformation("Analytics sync completed for tenant {Tenant}: {Days} days, {Errors} errors.",
            companyDb, days.Sent, errors.Sent);
        return TenantSyncOutcome.Sent(days.Sent, errors.Sent);
    }

    private async Task<TenantSyncOutcome> FailAsync(IServiceScope tenantScope, string companyDb, string error,
        int daysSent, int errorsSent)
    {
        // Records the failed attempt without marking any day; unsent rows stay unsynced for the next run.
        var analyticsRepository = tenantScope.ServiceProvider.GetRequiredService<IAnalyticsRepository>();
        // An empty date list records the failed attempt with status and reason but marks no day as
        // synced.
        await analyticsRepository.MarkSyncedAsync(DateTime.Now, [], "Failed", error);

        logger.LogWarning("Analytics sync failed for tenant {Tenant} after {Days} days and {Errors} errors: {Error}",
            companyDb, daysSent, errorsSent, error);
        return TenantSyncOutcome.Failed(error, daysSent, errorsSent);
    }

    /// <summary>
    /// The install fact, carrying the application version, DB provider and component versions.
    /// A component version that cannot be read is sent as not installed, never a failure.
    /// The returned value is the failure reason, or null on success.
    /// </summary>
    private async Task<string?> SendInstallationAsync(IServiceScope tenantScope, TelemetryTenant tenant,
        DateTime runStartedUtc, CancellationToken cancellationToken)
    {
        var authRepository = tenantScope.ServiceProvider.GetRequiredService<IAuthRepository>();

        var sapVersion = await ReadVersionAsync(tenant, "SAP Business One",
            async () => (await authRepository.GetSapDbVersionAsync())?.ToString());
        var beasVersion = await ReadVersionAsync(tenant, "beas",
            async () => (await authRepository.GetBeasDbVersionAsync())?.ToString());

        var versions = new InstallationVersions(AppVersion.Current, sapVersion, beasVersion, dbProvider);
        var payload = InstallationOtlpPayload.Build(tenant, versions, runStartedUtc);

        // Null from the collector means accepted; any other value is the failure reason passed
        // back to the caller.
        return await collector.ExportAsync(payload, cancellationToken);
    }

    /// <summary>
    /// A version source that cannot be read is treated as not installed, so the install fact
    /// still goes out.
    /// </summary>
    private async Task<string?> ReadVersionAsync(TelemetryTenant tenant, string component,
        Func<Task<string?>> readVersion)
    {
        try
        {
            return await readVersion();
        }
        catch (DbException ex)
        {
            logger.LogInformation(
                "Analytics sync could not read the {Component} version of tenant {Tenant}: {Reason}",
                component, tenant.CompanyDb, ex.Message);
            return null;
        }
    }

    private async Task<ExportProgress> SendDailyAnalyticsAsync(IServiceScope tenantScope, TelemetryTenant tenant,
        CancellationToken cancellationToken)
    {
        var analyticsRepository = tenantScope.ServiceProvider.GetRequiredService<IAnalyticsRepository>();

        var unsynced = await analyticsRepository.GetUnsyncedDailyAsync();

        var daysSent = 0;
        // Example: 130 unsynced days go out as batches of 60, 60 and 10, each marked synced right
        // after it is accepted.
        foreach (var batch in unsynced.Chunk(MaxDaysPerExport))
        {
            var breakdowns = await LoadBreakdownsAsync(analyticsRepository, batch);

            var payload = DailyAnalyticsOtlpPayload.Build(tenant, batch, breakdowns);
            var error = await collector.ExportAsync(payload, cancellationToken);
            if (error is not null)
            {
                // Batches already accepted stay marked; only this batch and the ones after it
                // remain unsynced.
                return new ExportProgress(daysSent, error);
            }

            // Local time, unlike the UTC run start used for the installation fact.
            await analyticsRepository.MarkSyncedAsync(DateTime.Now, batch.Select(day => day.Date).ToList(), "Success", null);
            daysSent += batch.Length;
        }

        return new ExportProgress(daysSent, null);
    }

    /// <summary>
    /// Each day's usage breakdown, keyed by the day-normalized date.
    /// </summary>
    private static async Task<Dictionary<DateTime, DailyUsageBreakdown>> LoadBreakdownsAsync(
        IAnalyticsRepository analyticsRepository, IEnumerable<DailyAnalyticsDto> days)
    {
        var breakdowns = new Dictionary<DateTime, DailyUsageBreakdown>();
        foreach (var day in days)
        {
            // Keyed by the date part, so a day row carrying a time of day still matches its
            // breakdown; a duplicate date keeps the last breakdown read.
            breakdowns[day.Date.Date] = await analyticsRepository.GetDailyUsageBreakdownAsync(day.Date);
        }

        return breakdowns;
    }

    private async Task<ExportProgress> SendErrorsAsync(IServiceScope tenantScope, TelemetryTenant tenant,
        CancellationToken cancellationToken)
    {
        var errorLogRepository = tenantScope.ServiceProvider.GetRequiredService<IErrorLogRepository>();

        var errorsSent = 0;
        List<ErrorLogDto> batch;
        do
        {
            // Each fetch returns rows not yet marked, so after marking, the next call yields the
            // following batch.
            batch = await errorLogRepository.GetUnsyncedErrorsAsync(MaxErrorsPerExport);
            if (batch.Count == 0)
            {
                break;
            }

            var payload = ErrorLogOtlpPayload.Build(tenant, batch);
            var error = await collector.ExportAsync(payload, cancellationToken);
            if (error is not null)
            {
                return new ExportProgress(errorsSent, error);
            }

            await errorLogRepository.MarkErrorsSyncedAsync(batch.Select(sent => sent.Id).ToList());
            errorsSent += batch.Count;
        } while (batch.Count == MaxErrorsPerExport);

        return new ExportProgress(errorsSent, null);
    }

    /// <summary>
    /// An unreadable setup table means the tenant is skipped; this is logged at information.
    /// </summary>
    private async Task<string?> FindCustomerIdentifierAsync(IServiceScope tenantScope, string companyDb,
        CancellationToken cancellationToken)
    {
        var beasWebSysSetupRepository = tenantScope.ServiceProvider.GetRequiredService<IBeasWebSysSetupRepository>();
        try
        {
            return await beasWebSysSetupRepository.GetCustomerIdentifierAsync(cancellationToken);
        }
        catch (DbException ex)
        {
            // Logged at information rather than warning, since a company without this table is
            // skipped, not failed.
            logger.LogInformation("Analytics sync skipped for tenant {Tenant}: @BEASWEB_SYS_SETUP is not readable ({Reason}).",
                companyDb, ex.Message);
            return null;
        }
    }

    private sealed record ExportProgress(int Sent, string? Error);

    private sealed record TenantSyncOutcome(TenantSyncStatus Status, int DaysSent, int ErrorsSent, string? Error)
    {
        public static readonly TenantSyncOutcome NoCustomerIdentifier
            = new(TenantSyncStatus.NoCustomerIdentifier, 0, 0, null);

        public static TenantSyncOutcome Sent(int daysSent, int errorsSent)
            => new(TenantSyncStatus.Sent, daysSent, errorsSent, null);

        public static TenantSyncOutcome Failed(string error, int daysSent = 0, int errorsSent = 0)
            => new(TenantSyncStatus.Failed, daysSent, errorsSent, error);
    }

    private enum TenantSyncStatus
    {
        Sent,
        NoCustomerIdentifier,
        Failed,
    }
}
