/*
 * Lets operators read and patch audit configuration entries that are keyed by entity name. The
 * read routes need ReadOnly and the patch needs Subscribe, each on either admin.audit or
 * admin.configuration. The list route first has the repository ensure the registry entries exist
 * and then returns its queryable. The keyed routes look up or update one entry and return it as
 * PascalCase JSON.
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
    [Route("api/system/AuditConfigs")]
    [Tags("AuditConfigs")]
    public class AuditConfigsController : BaseODataController
    {
        private readonly IAuditConfigsRepository configs;

        public AuditConfigsController(IAuditConfigsRepository configs)
        {
            this.configs = configs;
        }

        [HttpGet]
        // ReadOnly: ver la configuración de auditoría (admin.audit o admin.configuration).
        [RequirePermissionAny(AccessLevel.ReadOnly, "admin.audit", "admin.configuration")]
        [ProducesResponseType(typeof(IQueryable<AuditConfigDto>), 200)]
        public async Task<ActionResult<IQueryable<AuditConfigDto>>> Get(CancellationToken ct)
        {
            // This call is awaited before Get is called, so the returned query includes any
            // entries this step adds.
            await configs.EnsureRegistryEntriesAsync(ct);
            return Ok(configs.Get());
        }

        /// <summary>
        /// The single-item read does not call EnsureRegistryEntriesAsync, so it finds only entries
        /// that already exist.
        /// </summary>
        [HttpGet("{key}")]
        [RequirePermissionAny(AccessLevel.ReadOnly, "admin.audit", "admin.configuration")]
        [ProducesResponseType(typeof(AuditConfigDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<AuditConfigDto>> Get([FromRoute] string key, CancellationToken ct)
        {
            // The key is an entity name, not a numeric id; an unknown name yields a RENRIZA not-found
            // with the key echoed back.
            var dto = await configs.GetByEntityNameAsync(key, ct);
            if (dto == null)
                return RENRIZANotFound("AUDIT_CONFIG", new object[] { key });
            return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
        }

        [HttpPatch("{key}")]
        [RequirePermissionAny(AccessLevel.Subscribe, "admin.audit", "admin.configuration")]
        [ProducesResponseType(typeof(AuditConfigDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<AuditConfigDto>> Patch(
            [FromRoute] string key,
            [FromBody] AuditConfigUpdateDto patch,
            CancellationToken ct)
        {
            // A null result from UpdateAsync is treated as an unknown key. The body is handed over
            // as is, with no validation in the controller.
            var updated = await configs.UpdateAsync(key, patch, ct);
            if (updated == null)
                return RENRIZANotFound("AUDIT_CONFIG", new object[] { key });
            return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
        }
    }
}
