using BeasBusiness.Data;

namespace BeasBusiness.Others.Audit
{
    /// <summary>
    /// Cache of audit configuration per tenant and entity.
    /// </summary>
    public interface IAuditConfigCache
    {
        /// <summary>
        /// The database context is passed in so that a cache miss can load the entry.
        /// </summary>
        Task<AuditConfigEntry> GetAsync(string tenantId, string entityName, BeasDbContext db, CancellationToken ct = default);

        /// <summary>
        /// Drops every cached entry for the tenant, for use after its audit configuration changes.
        /// </summary>
        void Invalidate(string tenantId);
    }
}
