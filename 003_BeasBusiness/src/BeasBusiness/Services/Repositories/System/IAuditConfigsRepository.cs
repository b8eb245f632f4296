using BeasBusiness.Models.Audit;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// Audit configuration is keyed by entity name.
/// </summary>
public interface IAuditConfigsRepository
{
    IQueryable<AuditConfigDto> Get();
    /// <summary>
    /// Null when the entity has no audit configuration row.
    /// </summary>
    Task<AuditConfigDto?> GetByEntityNameAsync(string entityName, CancellationToken ct = default);
    /// <summary>
    /// Applies a partial update for one entity.
    /// </summary>
    Task<AuditConfigDto> UpdateAsync(string entityName, AuditConfigUpdateDto patch, CancellationToken ct = default);

    /// <summary>Idempotent registry seed: inserts the audit configuration rows that are not
    /// present yet.</summary>
    Task EnsureRegistryEntriesAsync(CancellationToken ct = default);
}
