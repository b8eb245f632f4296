/*
 * Gives read access to audit log entries to holders of the admin.audit read permission. The list
 * route returns the repository's queryable, and the keyed route filters that same queryable by
 * numeric id.
 */
using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Audit
{
    [Route("api/system/AuditLogs")]
    [Tags("AuditLogs")]
    // La lectura de los logs de auditoría se restringe a quienes tienen permiso de auditoría.
    [RequirePermission("admin.audit", AccessLevel.ReadOnly)]
    public class AuditLogsController : BaseODataController
    {
        private readonly IAuditLogsRepository auditLogs;

        public AuditLogsController(IAuditLogsRepository auditLogs)
        {
            this.auditLogs = auditLogs;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<AuditLogDto>), 200)]
        public ActionResult<IQueryable<AuditLogDto>> Get()
        {
            return Ok(auditLogs.Get());
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(AuditLogDto), 200)]
        [ProducesResponseType(404)]
        public ActionResult<AuditLogDto> Get([FromRoute] long key)
        {
            // The lookup takes the first entry whose Id equals key. With unique ids that is the
            // only match, and when nothing matches the result is null.
            var item = auditLogs.Get().FirstOrDefault(x => x.Id == key);
            if (item == null)
                return RENRIZANotFound("AUDIT_LOG", new object[] { key });
            // A hit is serialized with the PascalCase options, whereas the list route returns
            // through Ok.
            return new JsonResult(item, RenrizaJsonOptions.PascalCase);
        }
    }
}
