/*
 * Runs a daily analytics roll-up for every tenant database. One scope reads the tenant database
 * names from the auth repository. Then, for each non-empty name, a fresh scope points its
 * TenantProvider at that database and asks the analytics repository to aggregate yesterday. Every
 * tenant gets its own scope, so the tenant override and scoped services stay separate between
 * tenants. A failure in one tenant is logged as a warning and the loop moves on to the next.
 */
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.System.Auth;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Views.Analytics;

public class AnalyticsAggregationOrchestrator(
    IServiceScopeFactory scopeFactory,
    ILogger<AnalyticsAggregationOrchestrator> logger)
{
    public async Task AggregateAllTenantsAsync(CancellationToken cancellationToken)
    {
        using var scope = scopeFactory.CreateScope();

        var companyDatabases = await scope.ServiceProvider
            .GetRequiredService<IAuthRepository>().Get()
            .Select(c => c.Database)
            .ToListAsync(cancellationToken);

        // Yesterday is computed once, before the loop, so every tenant aggregates the same day
        // even if the run crosses midnight.
        var yesterday = DateTime.Today.AddDays(-1);

        foreach (var companyDb in companyDatabases)
        {
            if (string.IsNullOrEmpty(companyDb))
                continue;

            try
            {
                // The override is applied to this scope's TenantProvider before the repository is
                // resolved from that same scope.
                using var tenantScope = scopeFactory.CreateScope();
                var tenantProvider = tenantScope.ServiceProvider.GetRequiredService<TenantProvider>();
                tenantProvider.SetTenantOverride(companyDb);

                var repository = tenantScope.ServiceProvider.GetRequiredService<IAnalyticsRepository>();
                await repository.AggregateDailyAsync(yesterday);

                logger.LogInformation("Analytics daily aggregation completed for tenant {Tenant}.", companyDb);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Analytics daily aggregation failed for tenant {Tenant}.", companyDb);
            }
        }
    }
}
