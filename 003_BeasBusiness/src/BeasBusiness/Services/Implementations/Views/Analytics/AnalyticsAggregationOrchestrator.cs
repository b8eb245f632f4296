using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.System.Auth;
using BeasBusiness.Services.Repositories.Views;

namespace BeasBusiness.Services.Implementations.Views.Analytics;

public class AnalyticsAggregationOrchestrator
{
    // This ceiling bounds the catch-up backfill (one run walks at most this many days)
    // while keeping the daily incremental job on its normal one-day path.
    private const int MaxCatchUpDays = 31;

    private readonly IServiceScopeFactory scopeFactory;
    private readonly ILogger<AnalyticsAggregationOrchestrator> logger;

    // Serializes whole runs so they never overlap.
    private readonly SemaphoreSlim runLock = new(1, 1);

    public AnalyticsAggregationOrchestrator(
        IServiceScopeFactory scopeFactory,
        ILogger<AnalyticsAggregationOrchestrator> logger)
    {
        this.scopeFactory = scopeFactory;
        this.logger = logger;
    }

    public async Task AggregateAllTenantsAsync(CancellationToken cancellationToken)
    {
        // A second caller waits for the running pass rather than skipping it. The token only
        // cancels that wait.
        await this.runLock.WaitAsync(cancellationToken);
        try
        {
            await this.AggregateTenantsAsync(cancellationToken);
        }
        finally
        {
            this.runLock.Release();
        }
    }

    private async Task AggregateTenantsAsync(CancellationToken cancellationToken)
    {
        // This outer scope serves only the company list; tenant work uses its own scopes.
        using var scope = this.scopeFactory.CreateScope();
        var authRepo = scope.ServiceProvider.GetRequiredService<IAuthRepository>();

        var companyDatabases = await authRepo.GetCompanyDatabasesAsync(cancellationToken);
        // Yesterday, date-only and inclusive: the calendar day is over and its data final.
        var yesterday = DateTime.Today.AddDays(-1);

        foreach (var company in companyDatabases)
        {
            if (string.IsNullOrEmpty(company))
            {
                continue;
            }

            try
            {
                // A fresh scope per tenant keeps the tenant override and the repository it
                // resolves from leaking into the next company.
                using var tenantScope = this.scopeFactory.CreateScope();
                // Explicit tenant: this job has no request, so there is no X-Company header.
                tenantScope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(company);

                var analyticsRepo = tenantScope.ServiceProvider.GetRequiredService<IAnalyticsRepository>();

                var lastAggregated = await analyticsRepo.GetLastAggregatedDayAsync();
                foreach (var day in DaysToAggregate(lastAggregated, yesterday))
                {
                    await analyticsRepo.AggregateDailyAsync(day);
                }

                this.logger.LogInformation(
                    "Analytics daily aggregation completed for tenant {Tenant}.", company);
            }
            catch (Exception ex)
            {
                // Catching per tenant lets the remaining companies run. Days already aggregated
                // before the failure stay done, and the next run resumes after the last aggregated
                // day.
                this.logger.LogWarning(ex, "Analytics daily aggregation failed for tenant {Tenant}.", company);
            }
        }
    }

    /// <summary>
    /// Days (date-only, inclusive) to aggregate for one tenant: every day after the last one
    /// already aggregated up to yesterday, capped at MaxCatchUpDays so a huge gap
    /// cannot turn one run into an unbounded scan. First run (null) is yesterday only.
    /// </summary>
    internal static IEnumerable<DateTime> DaysToAggregate(DateTime? lastAggregatedDay, DateTime yesterday)
    {
        // .Date drops any time part, so the loop steps on midnight boundaries.
        var start = lastAggregatedDay.HasValue
            ? lastAggregatedDay.Value.Date.AddDays(1)
            : yesterday;

        // Yesterday minus 30 days gives 31 days inclusive: with yesterday on March 31 the floor is
        // March 1, and anything older is skipped.
        var floor = yesterday.AddDays(-(MaxCatchUpDays - 1));
        if (start < floor) start = floor;
        // Clamping to yesterday means a tenant that is already up to date still gets yesterday
        // aggregated again, so the sequence is never empty.
        if (start > yesterday) start = yesterday;

        for (var day = start; day <= yesterday; day = day.AddDays(1))
        {
            yield return day;
        }
    }
}
