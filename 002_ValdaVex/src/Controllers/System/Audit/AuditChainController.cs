/*
 * Exposes a single read-only check of the audit log hash chain, gated by the admin.audit read
 * permission, and returns the verification result the repository computes.
 */
using System.Threading;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Audit
{
    [ApiController]
    [Route("api/system/AuditChain")]
    [Tags("AuditChain")]
    [RequirePermission("admin.audit", AccessLevel.ReadOnly)]
    public class AuditChainController : ControllerBase
    {
        private readonly IAuditLogsRepository auditLogs;

        public AuditChainController(IAuditLogsRepository auditLogs)
        {
            this.auditLogs = auditLogs;
        }

        // GET /api/system/AuditChain/verify
        // Verifies the integrity of the audit hash chain.
        // ReadOnly = operadores con admin.audit.
        [HttpGet("verify")]
        [ProducesResponseType(typeof(AuditChainVerificationDto), 200)]
        public async Task<IActionResult> Verify(CancellationToken ct)
        {
            var result = await auditLogs.VerifyChainAsync(ct);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
