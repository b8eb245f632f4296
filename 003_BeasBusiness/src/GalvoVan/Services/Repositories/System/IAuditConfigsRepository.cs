/*
 * Declares audit configuration access keyed by entity name: a queryable listing, a lookup that may
 * return null, a patch-based update and a registry-ensuring call.
 */
using BeasBusiness.Models.Audit;

namespace BeasBusiness.Services.Repositories.System;

public interface IAuditConfigsRepository
{
    IQueryable<AuditConfigDto> Get();
    Task<AuditConfigDto?> GetByEntityNameAsync(string entityName, CancellationToken ct = default);
    Task<AuditConfigDto> UpdateAsync(string entityName, AuditConfigUpdateDto patch, CancellationToken ct = default);
    Task EnsureRegistryEntriesAsync(CancellationToken ct = default);
}
