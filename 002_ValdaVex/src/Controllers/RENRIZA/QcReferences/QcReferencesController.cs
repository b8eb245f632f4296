/*
 * Exposes create, read, update and delete over QC references keyed by an integer number, with each
 * action forwarding to the references repository. Reads need read permission on
 * item-quality-control, and the write actions add an update-level requirement on the same
 * permission. Create and update take the current user from the base controller and pass it to the
 * repository with the DTO. Creation answers with a location link that points at the keyed Get.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcReference;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcReferences;

[Route("api/renriza/QcReferences")]
[Tags("QC References")]
[RequirePermission("item-quality-control", AccessLevel.Read)]
public class QcReferencesController : BaseODataController
{
    private readonly IQcReferencesRepository qcReferencesService;

    public QcReferencesController(IQcReferencesRepository qcReferencesService)
    {
        this.qcReferencesService = qcReferencesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcReferenceDto>), 200)]
    public ActionResult<IQueryable<QcReferenceDto>> Get()
    {
        // The query is handed to Ok without being executed here, so it runs only when the response
        // is written.
        return Ok(qcReferencesService.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(QcReferenceDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<QcReferenceDto>> Get([FromRoute] int key)
    {
        var dto = await qcReferencesService.GetByKeyAsync(key);
        // A null result from the repository is the only not-found path in this action. The error
        // carries the entity tag and the requested key.
        if (dto == null)
            return RENRIZANotFound("QC_REFERENCE", key);
        return Ok(dto);
    }

    [HttpPost]
    [RequirePermission("item-quality-control", AccessLevel.Update)]
    [ProducesResponseType(typeof(QcReferenceDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<QcReferenceDto>> Post([FromBody] QcReferenceDto dto)
    {
        var currentUser = GetCurrentUser();
        var created = await qcReferencesService.CreateAsync(dto, currentUser);
        // Both overloads are named Get, and the supplied key route value lets link generation
        // match the {key} route. The key comes from created.Number, not from the request body.
        return CreatedAtAction(nameof(Get), new { key = created.Number }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("item-quality-control", AccessLevel.Update)]
    [ProducesResponseType(typeof(QcReferenceDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<QcReferenceDto>> Put(
        [FromRoute] int key,
        [FromBody] QcReferenceDto dto)
    {
        var currentUser = GetCurrentUser();
        // The route key and the body go to the repository together, and the controller does not
        // compare them.
        var updated = await qcReferencesService.UpdateAsync(key, dto, currentUser);
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("item-quality-control", AccessLevel.Update)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] int key)
    {
        await qcReferencesService.DeleteAsync(key);
        return NoContent();
    }
}
