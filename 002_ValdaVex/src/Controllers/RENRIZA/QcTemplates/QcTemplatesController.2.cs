/*
 * Provides read, create, update and delete endpoints for QC templates keyed by a string Code, each
 * delegating to the templates repository. Reads need Read level on qc-templates, while POST, PUT
 * and DELETE carry their own Write-level attribute. The write actions pass the user from
 * GetCurrentUser along with the data, and the keyed GET is the target of the Location link that
 * POST returns.
 */
namespace ValdaVex.Controllers.RENRIZA.QcTemplates
{
    using ValdaVex.Others.Authorization;
    using ValdaVex.Others.Controllers;
    using BeasBusiness.Models.QcTemplate;
    using BeasBusiness.Services.Repositories.Entities;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Controller for managing QC template master data
    /// </summary>
    [Route("api/renriza/QcTemplates")]
    [Tags("QC Templates")]
    [RequirePermission("qc-templates", BeasBusiness.Models.Permission.AccessLevel.Read)]
    public class QcTemplatesController : BaseODataController
    {
        private readonly IQcTemplatesRepository qcTemplatesService;

        public QcTemplatesController(IQcTemplatesRepository qcTemplatesService)
        {
            this.qcTemplatesService = qcTemplatesService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<QcTemplateDto>), 200)]
        public ActionResult<IQueryable<QcTemplateDto>> Get()
        {
            // The repository query is returned unmaterialized and is enumerated when the response
            // is written.
            return Ok(this.qcTemplatesService.Get());
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(QcTemplateDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<QcTemplateDto>> Get([FromRoute] string key)
        {
            var entity = await this.qcTemplatesService.GetByKeyAsync(key);
            // A null result becomes the shared not-found response, labelled "QC Template" and
            // naming Code with the requested key.
            if (entity == null)
                return this.RENRIZANotFound("QC Template", ("Code", key));
            return Ok(entity);
        }

        [HttpPost]
        [RequirePermission("qc-templates", BeasBusiness.Models.Permission.AccessLevel.Write)]
        [ProducesResponseType(typeof(QcTemplateDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<QcTemplateDto>> Post([FromBody] QcTemplateDto dto)
        {
            var user = this.GetCurrentUser();
            var created = await this.qcTemplatesService.CreateAsync(dto, user);
            // The Location link points at the keyed Get using the Code from CreateAsync's result,
            // not the one in the posted dto.
            return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
        }

        [HttpPut("{key}")]
        [RequirePermission("qc-templates", BeasBusiness.Models.Permission.AccessLevel.Write)]
        [ProducesResponseType(typeof(QcTemplateDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<QcTemplateDto>> Put(
            [FromRoute] string key,
            [FromBody] QcTemplateDto dto)
        {
            var user = this.GetCurrentUser();
            // The route key and the body are both passed on; this action does not compare key with
            // dto.Code.
            var updated = await this.qcTemplatesService.UpdateAsync(key, dto, user);
            return Ok(updated);
        }

        [HttpDelete("{key}")]
        [RequirePermission("qc-templates", BeasBusiness.Models.Permission.AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // Nothing is checked beforehand, and 204 follows only if DeleteAsync completes without
            // throwing.
            await this.qcTemplatesService.DeleteAsync(key);
            return NoContent();
        }
    }
}
