/*
 * Provides create, read, update and delete over QC templates keyed by a string code, delegating
 * each action to the templates repository. Reading needs read permission on qc-templates, and
 * create, update and delete also demand update permission on it. The keyed Get and the Put both
 * carry an OptimisticConcurrency attribute with the same "BEAS_QS" argument.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcTemplate;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcTemplates;

[Route("api/renriza/QcTemplates")]
[Tags("QC Templates")]
[RequirePermission("qc-templates", AccessLevel.Read)]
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
        // The query is returned unexecuted, so enumeration happens when the response is
        // serialized.
        return Ok(qcTemplatesService.Get());
    }

    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_QS")]
    [ProducesResponseType(typeof(QcTemplateDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<QcTemplateDto>> Get([FromRoute] string key)
    {
        var dto = await qcTemplatesService.GetByKeyAsync(key);
        // A null result from the repository maps to a not-found error tagged QC_TEMPLATE with the
        // string key.
        if (dto == null)
            return RENRIZANotFound("QC_TEMPLATE", key);
        return Ok(dto);
    }

    [HttpPost]
    [RequirePermission("qc-templates", AccessLevel.Update)]
    [ProducesResponseType(typeof(QcTemplateDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<QcTemplateDto>> Post([FromBody] QcTemplateDto dto)
    {
        var currentUser = GetCurrentUser();
        var created = await qcTemplatesService.CreateAsync(dto, currentUser);
        // The location uses created.Code, which is the string key the keyed Get route expects.
        // Both overloads are named Get, and the key route value selects the keyed one.
        return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("qc-templates", AccessLevel.Update)]
    [OptimisticConcurrency("BEAS_QS")]
    [ProducesResponseType(typeof(QcTemplateDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<QcTemplateDto>> Put(
        [FromRoute] string key,
        [FromBody] QcTemplateDto dto)
    {
        var currentUser = GetCurrentUser();
        // The controller does not compare the route key with dto.Code, and both go to the
        // repository together with the current user.
        var updated = await qcTemplatesService.UpdateAsync(key, dto, currentUser);
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("qc-templates", AccessLevel.Update)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await qcTemplatesService.DeleteAsync(key);
        return NoContent();
    }
}
