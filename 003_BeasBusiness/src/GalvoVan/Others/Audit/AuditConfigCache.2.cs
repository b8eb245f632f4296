using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Models.Audit;
using BeasBusiness.Others.Tenant;

namespace BeasBusiness.Others.Audit;

/// <summary>Immutable entry cached per tenant.</summary>
public readonly record struct AuditConfigEntry(bool IsEnabled, bool RequiresReason);

/// <summary>
/// Per-tenant in-memory cache of <see cref="AuditConfigDB"/> entries.
///
/// First call for a tenant issues a single
/// <c>SELECT * FROM AuditConfig</c> and stores the result in a
/// <see cref="ConcurrentDictionary{String, Dictionary}"/>; all subsequent calls are
/// O(1) lookups with zero DB roundtrips.
///
/// When no <see cref="AuditConfigDB"/> row exists for a given entity name,
/// the default <c>IsEnabled=false / RequiresReason=false</c> is returned —
/// opt-in/opt-out is intentional.
/// </summary>
public sealed class AuditConfigCache : IAuditConfigCache
{
    /// <summary>
    /// Entities with no config row are not audited and need no reason.
    /// </summary>
    private static readonly AuditConfigEntry Default = new(IsEnabled: false, RequiresReason: false);

    private readonly ConcurrentDictionary<string, Dictionary<string, AuditConfigEntry>> cache = new();
    private readonly SemaphoreSlim loadLock = new(1, 1);

    /// <summary>
    /// The registry argument is accepted but not used.
    /// </summary>
    public AuditConfigCache(IAuditableEntityRegistry _) { }

    public async Task<AuditConfigEntry> GetAsync(string tenantId, string entityName, BeasDbContext db, CancellationToken ct = default)
    {
        // The cache key is the tenant id, but the load reads every AuditConfigs row visible to the
        // given context, so the context must already be scoped to that tenant.
        if (!cache.TryGetValue(tenantId, out var tenantCache))
            tenantCache = await LoadAsync(tenantId, db, ct);

        return tenantCache.TryGetValue(entityName, out var entry) ? entry : Default;
    }

    /// <summary>Invalidates the cached entries for a specific tenant.</summary>
    public void Invalidate(string tenantId)
    {
        cache.TryRemove(tenantId, out _);
    }

    private async Task<Dictionary<string, AuditConfigEntry>> LoadAsync(string tenantId, BeasDbContext db, CancellationToken ct)
    {
        // One lock for all tenants means a load for one tenant waits behind a load for any other
        // tenant.
        await loadLock.WaitAsync(ct);
        try
        {
            // Double-checked: another thread may have populated while we waited
            if (cache.TryGetValue(tenantId, out var existing))
                return existing;

            var rows = await db.AuditConfigs.AsNoTracking().ToListAsync(ct);
            // ToDictionary throws if two config rows share an EntityName, and then nothing is
            // cached and the save fails.
            var map = rows.ToDictionary(
                r => r.EntityName,
                r => new AuditConfigEntry(r.IsEnabled, r.RequiresReason));

            // Cached entries never expire; config edits take effect only after Invalidate is
            // called for the tenant.
            cache[tenantId] = map;
            return map;
        }
        finally
        {
            loadLock.Release();
        }
    }
}
