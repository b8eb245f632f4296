/*
 * Queries audit log entries and verifies their chain into a result DTO.
 */
using BeasBusiness.Models.Audit;

namespace BeasBusiness.Services.Repositories.System;

public interface IAuditLogsRepository
{
    IQueryable<AuditLogDto> Get();
    Task<AuditChainVerificationDto> VerifyChainAsync(CancellationToken ct = default);
}
