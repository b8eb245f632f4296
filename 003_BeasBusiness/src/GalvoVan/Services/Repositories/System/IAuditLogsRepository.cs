/*
 * Exposes audit log rows as a queryable, plus one call that verifies the log chain.
 */
using BeasBusiness.Models.Audit;

namespace BeasBusiness.Services.Repositories.System;

public interface IAuditLogsRepository
{
    IQueryable<AuditLogDto> Get();
    Task<AuditChainVerificationDto> VerifyChainAsync(CancellationToken ct = default);
}
