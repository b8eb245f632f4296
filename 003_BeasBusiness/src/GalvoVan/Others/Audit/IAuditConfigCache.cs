using BeasBusiness.Data;

namespace BeasBusiness.Others.Audit;

/// <summary>
/// Process-wide cache of <c>sysAuditConfig</c> rows, keyed by (tenant, entityName).
/// Auditable-interceptor consults this on every <c>SaveChanges</c>; the cost
/// of loading + deserialising is amortised over all subsequent calls.
///
/// Tenant-aware because the BeasBusiness path-rooted DB context points at a
/// tenant-specific database - the same CLR
/// type can have different audit configuration in different companies.
///
/// Invalidation: Write endpoints call <see cref="Invalidate"/> after a
/// successful SaveChanges.
/// </summary>
public interface IAuditConfigCache
{
    /// <summary>
    /// Return the parsed config for (<paramref name="tenantId"/>, <paramref name="entityName"/>).
    /// Sentinel "AllExcluded" is cached for negative lookups. On first call (or
    /// after an invalidation) reads <c>sysAuditConfig</c> via
    /// <paramref name="db"/>.
    /// </summary>
    Task<AuditConfigEntry> GetAsync(
        string tenantId, string entityName, BeasDbContext db,
        CancellationToken ct = default);

    /// <summary>Drop the cache for one tenant. Call after writes to <c>sysAuditConfig</c>.</summary>
    void Invalidate(string tenantId);
}
