/*
 * Runs the session cleanup orchestrator once, the way its background worker would, and checks that
 * it revokes a session whose expiry has passed while leaving an unexpired one active. Both
 * sessions are created through the sessions repository in a scope pinned to the test company, then
 * reread from that repository after cleanup.
 */
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Implementations.Entities.Sessions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Web;

/// <summary>The session cleanup worker's job, as its background service runs it: across the company list, per tenant.</summary>
[Collection(WebHostCollection.Name)]
public class SessionCleanupTests(WebHost host)
{
    [Fact]
    public async Task CleanupExpiresAStaleSessionAndKeepsAFreshOne()
    {
        using var scope = host.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(WebHost.Company);
        var sessions = scope.ServiceProvider.GetRequiredService<ISessionsRepository>();
        // Its expiry is one day in the past, so cleanup should catch it.
        var stale = await sessions.CreateAsync("manager", "manager", "sl-stale", "", null, null, DateTime.Now.AddDays(-1));
        // Its expiry is one day ahead, so cleanup must leave it alone.
        var fresh = await sessions.CreateAsync("manager", "manager", "sl-fresh", "", null, null, DateTime.Now.AddDays(1));

        // The orchestrator is resolved from the root services, not from the test's scope, and
        // walks every tenant itself.
        await host.Services.GetRequiredService<SessionCleanupOrchestrator>().CleanupAllTenantsAsync(CancellationToken.None);

        var staleAfter = await sessions.GetByKeyAsync(stale.Code);
        var freshAfter = await sessions.GetByKeyAsync(fresh.Code);
        // The stale session becomes inactive with the reason "Expired". The fresh one stays active
        // with no reason set.
        Assert.Equal((false, "Expired"), (staleAfter!.IsActive, staleAfter.RevokedReason));
        Assert.Equal((true, null), (freshAfter!.IsActive, freshAfter.RevokedReason));
    }
}
