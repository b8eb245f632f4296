using System;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.SBOCommon;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Linq;

namespace BeasBusiness.Services.Implementations.Entities.Sessions
{
    /// <summary>
    /// Runs the expired-session cleanup for every tenant. Iterates the company
    /// databases and, for each, resolves the sessions repository in its own scope
    /// with the TenantProvider override set to that company's database.
    /// </summary>
    public class SessionCleanupOrchestrator
    {
        private readonly IServiceScopeFactory scopeFactory;
        private readonly ILogger<SessionCleanupOrchestrator> logger;

        public SessionCleanupOrchestrator(IServiceScopeFactory scopeFactory, ILogger<SessionCleanupOrchestrator> logger)
        {
            this.scopeFactory = scopeFactory;
            this.logger = logger;
        }

        public async Task CleanupAllTenantsAsync(CancellationToken cancellationToken)
        {
            // This outer scope is only used to list the company databases; each tenant gets its
            // own scope below.
            using var scope = this.scopeFactory.CreateScope();
            var authService = scope.ServiceProvider.GetRequiredService<IAuthRepository>();

            var companyDatabases = await authService.Get()
                .Select(c => c.Database)
                .ToListAsync(cancellationToken);

            foreach (var companyDb in companyDatabases)
            {
                // Companies with no database name are skipped, since there is nothing to point the
                // override at.
                if (string.IsNullOrEmpty(companyDb)) continue;

                try
                {
                    // A fresh scope per tenant, with the tenant override set so the
                    // repository works against this company's database.
                    using var tenantScope = this.scopeFactory.CreateScope();
                    var tenantProvider = tenantScope.ServiceProvider.GetRequiredService<TenantProvider>();
                    // The override must be set before the repository is resolved, so the
                    // repository is built against this company's database.
                    tenantProvider.SetTenantOverride(companyDb);

                    var sessionsRepository = tenantScope.ServiceProvider.GetRequiredService<ISessionsRepository>();
                    await sessionsRepository.CleanupExpiredSessionsAsync();

                    this.logger.LogInformation("Session cleanup completed for tenant {Tenant}.", companyDb);
                }
                catch (Exception ex)
                {
                    this.logger.LogWarning(ex, "Session cleanup failed for tenant {Tenant}.", companyDb);
                }
            }
        }
    }
}
