/*
 * Looks up the list of tenant databases through the auth repository and, for each tenant name that
 * is not empty, deletes expired sessions in that tenant. Each tenant gets its own DI scope. The
 * scoped TenantProvider is pointed at the tenant before the sessions repository is resolved from
 * the same scope. If one tenant fails, a warning is logged and the loop moves on, so one bad
 * database does not stop the tenants after it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.Sessions
{
    /// <summary>
    /// Runs session cleanup for every configured tenant across all companies.
    /// </summary>
    public class SessionCleanupOrchestrator
    {
        /// <summary>
        /// The scope factory creates one scope for the tenant lookup and a new scope for each
        /// tenant, so scoped services are never shared between tenants.
        /// </summary>
        private readonly IServiceScopeFactory scopeFactory;
        private readonly ILogger<SessionCleanupOrchestrator> logger;

        public SessionCleanupOrchestrator(IServiceScopeFactory scopeFactory, ILogger<SessionCleanupOrchestrator> logger)
        {
            this.scopeFactory = scopeFactory;
            this.logger = logger;
        }

        public async Task CleanupAllTenantsAsync(CancellationToken cancellationToken)
        {
            using IServiceScope authScope = scopeFactory.CreateScope();
            IAuthRepository authRepository = authScope.ServiceProvider.GetRequiredService<IAuthRepository>();

            // The token is used only for this lookup; the auth scope stays open until the method
            // returns.
            IEnumerable<string> tenants = await authRepository.GetCompanyDatabasesAsync(cancellationToken);

            foreach (string tenant in tenants)
            {
                // Null or empty names are skipped silently, without a log entry, and are never
                // passed to SetTenantOverride.
                if (string.IsNullOrEmpty(tenant))
                {
                    continue;
                }

                try
                {
                    using IServiceScope scope = scopeFactory.CreateScope();
                    TenantProvider tenantProvider = scope.ServiceProvider.GetRequiredService<TenantProvider>();
                    // The override is set before ISessionsRepository is resolved from this scope,
                    // so services created afterwards in the scope can read the chosen tenant.
                    tenantProvider.SetTenantOverride(tenant);

                    ISessionsRepository sessionsRepository = scope.ServiceProvider.GetRequiredService<ISessionsRepository>();
                    await sessionsRepository.CleanupExpiredSessionsAsync();

                    logger.LogInformation("Session cleanup completed for tenant {Tenant}.", tenant);
                }
                catch (Exception exception)
                {
                    // Every exception is caught here, including one thrown while resolving
                    // services, so the loop continues with the next tenant.
                    logger.LogWarning(exception, "Session cleanup failed for tenant {Tenant}.", tenant);
                }
            }
        }
    }
}
