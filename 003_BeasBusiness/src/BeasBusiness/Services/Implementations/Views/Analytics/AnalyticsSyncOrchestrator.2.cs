/*
 * Pushes each tenant's unsynced daily analytics records to a central HTTP endpoint and records the
 * outcome for each tenant. SyncAllTenantsAsync reads the tenant database names through
 * IAuthRepository in one scope. For each name it opens a separate scope, points that scope's
 * TenantProvider at the database and resolves IAnalyticsRepository from it. Records are posted as
 * a JSON AnalyticsSyncPayload, and success or failure is written back through MarkSyncedAsync. A
 * failure for one tenant is logged and does not stop the loop.
 */
using BeasBusiness.Models.Analytics;
using BeasBusiness.Models.System.Auth;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.System.Auth;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace BeasBusiness.Services.Implementations.Views.Analytics;

public class AnalyticsSyncOrchestrator
{
    private readonly IServiceScopeFactory scopeFactory;
    private readonly ILogger<AnalyticsSyncOrchestrator> logger;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly AnalyticsSettings settings;

    public AnalyticsSyncOrchestrator(
        IServiceScopeFactory scopeFactory,
        ILogger<AnalyticsSyncOrchestrator> logger,
        IHttpClientFactory httpClientFactory,
        IOptions<AnalyticsSettings> settings)
    {
        this.scopeFactory = scopeFactory;
        this.logger = logger;
        this.httpClientFactory = httpClientFactory;
        this.settings = settings.Value;
    }

    public async Task SyncAllTenantsAsync(CancellationToken cancellationToken)
    {
        using var scope = scopeFactory.CreateScope();
        var authRepo = scope.ServiceProvider.GetRequiredService<IAuthRepository>();
        // Only the Database column is read, and this outer scope is disposed when the method
        // returns.
        var tenants = await authRepo.Get().Select(c => c.Database).ToListAsync(cancellationToken);

        foreach (var companyDb in tenants)
        {
            if (string.IsNullOrEmpty(companyDb))
            {
                continue;
            }

            try
            {
                // Each tenant gets its own scope, and the override is set on that scope's
                // TenantProvider before the analytics repository is resolved from it.
                using var tenantScope = scopeFactory.CreateScope();
                var tenantProvider = tenantScope.ServiceProvider.GetRequiredService<TenantProvider>();
                tenantProvider.SetTenantOverride(companyDb);

                var analyticsRepo = tenantScope.ServiceProvider.GetRequiredService<IAnalyticsRepository>();
                var unsyncedRecords = await analyticsRepo.GetUnsyncedDailyAsync();

                // When there is nothing to send, no request is made and no sync result is
                // recorded.
                if (unsyncedRecords.Count == 0)
                {
                    continue;
                }

                var payload = new AnalyticsSyncPayload
                {
                    InstallationId = settings.Sync.InstallationId,
                    CompanyDB = companyDb,
                    SyncTimestamp = DateTime.UtcNow,
                    DailyRecords = unsyncedRecords
                };

                var client = httpClientFactory.CreateClient("AnalyticsSync");
                var content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");

                var response = await client.PostAsync(settings.Sync.CentralUrl, content, cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    // The stored count is the number of records posted. This stamp uses local
                    // time, while the payload's SyncTimestamp is UTC.
                    await analyticsRepo.MarkSyncedAsync(DateTime.Now, unsyncedRecords.Count, "Success", null);
                    logger.LogInformation(
                        "Analytics sync completed for tenant {Tenant}: {Count} records.",
                        companyDb,
                        unsyncedRecords.Count);
                }
                else
                {
                    var body = await response.Content.ReadAsStringAsync(cancellationToken);
                    var error = $"HTTP {(int)response.StatusCode}: {body}";
                    // The error text is cut to its first 2000 characters and keeps the HTTP status
                    // prefix. For example, a 500 reply with a 3000-character body stores "HTTP
                    // 500: " plus the first 1990 characters of the body.
                    if (error.Length > 2000)
                    {
                        error = error.Substring(0, 2000);
                    }

                    await analyticsRepo.MarkSyncedAsync(DateTime.Now, 0, "Failed", error);
                    logger.LogWarning("Analytics sync failed for tenant {Tenant}: {Error}", companyDb, error);
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including those from the HTTP call, are only logged, and no sync
                // result is recorded for this tenant. The loop then continues with the next
                // tenant.
                logger.LogWarning(ex, "Analytics sync failed for tenant {Tenant}.", companyDb);
            }
        }
    }
}
