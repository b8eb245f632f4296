/*
 * Caches audit settings per tenant. The first GetAsync for a tenant loads every audit config row
 * into a map keyed by entity name. Later calls read that map without querying until Invalidate
 * drops the tenant. An unknown entity name gets a disabled entry that needs no reason.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Audit;
using Microsoft.EntityFrameworkCore;
using System.Collections.Concurrent;

namespace BeasBusiness.Others.Audit;

public sealed class AuditConfigCache : IAuditConfigCache
{
    private static readonly AuditConfigEntry Default = new(IsEnabled: false, RequiresReason: false);

    private readonly ConcurrentDictionary<string, Dictionary<string, AuditConfigEntry>> cache = new();
    private readonly SemaphoreSlim loadLock = new(1, 1);

    public AuditConfigCache(IAuditableEntityRegistry _) { }

    public async Task<AuditConfigEntry> GetAsync(string tenantId, string entityName, BeasDbContext db, CancellationToken ct = default)
    {
        // This is the lock-free fast path. On a miss, LoadAsync checks again under the semaphore,
        // so concurrent first calls for one tenant query only once.
        if (!cache.TryGetValue(tenantId, out var byTenant))
            byTenant = await LoadAsync(tenantId, db, ct);

        return byTenant.TryGetValue(entityName, out var entry) ? entry : Default;
    }

    public void Invalidate(string tenantId) => cache.TryRemove(tenantId, out _);

    private async Task<Dictionary<string, AuditConfigEntry>> LoadAsync(string tenantId, BeasDbContext db, CancellationToken ct)
    {
        await loadLock.WaitAsync(ct);
        try
        {
            if (cache.TryGetValue(tenantId, out var existing))
                return existing;

            // Kein IsEnabled-Filter: auch ausgeschaltete Eintraege werden mit ihrem
            // RequiresReason-Wert in den Cache geladen.
            var rows = await db.AuditConfigs.AsNoTracking().ToListAsync(ct);

            // Rows with a duplicate EntityName make ToDictionary throw, and in that case nothing
            // is cached for the tenant.
            var map = rows.ToDictionary(
                r => r.EntityName,
                r => new AuditConfigEntry(r.IsEnabled, r.RequiresReason));

            cache[tenantId] = map;
            return map;
        }
        finally
        {
            loadLock.Release();
        }
    }
}
