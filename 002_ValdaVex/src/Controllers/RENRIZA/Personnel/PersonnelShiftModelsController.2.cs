/*
 * Serves create, read, update and delete for shift-model records identified by a composite key: a
 * person id plus a start date. Routes carry both parts as two path segments, and each action hands
 * the pair straight to the repository. The class is marked with Read access on "personnel", and
 * the write actions are also marked with Write. Only the single-record Get produces its own 404.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel;

[Route("api/renriza/PersonnelShiftModels")]
[Tags("Personnel")]
[RequirePermission("personnel", AccessLevel.Read)]
public class PersonnelShiftModelsController : BaseODataController
{
    private readonly IPersonnelShiftModelsRepository shiftModelsService;

    public PersonnelShiftModelsController(IPersonnelShiftModelsRepository shiftModelsService)
    {
        this.shiftModelsService = shiftModelsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<PersonnelShiftModelDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<PersonnelShiftModelDto>> Get()
    {
        // Returned unmaterialized, so enumeration happens when the response is written.
        return Ok(shiftModelsService.Get());
    }

    [HttpGet("{keyPersId}/{keyVonDatum}")]
    [ProducesResponseType(typeof(PersonnelShiftModelDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PersonnelShiftModelDto>> Get([FromRoute] string keyPersId, [FromRoute] DateTime keyVonDatum)
    {
        // Both key parts must match. keyVonDatum is bound from its path segment as a DateTime, and
        // keyPersId is not trimmed, unlike the lookup in PersonnelController.
        var entity = await shiftModelsService.GetByKeyAsync(keyPersId, keyVonDatum);
        if (entity is null)
        {
            // The not-found error names both key parts, so a caller can see which person and start
            // date had no row.
            return RENRIZANotFound("Personnel Shift Model", ("PersId", keyPersId), ("VonDatum", keyVonDatum));
        }
        return Ok(entity);
    }

    [HttpPost]
    [RequirePermission("personnel", AccessLevel.Write)]
    [ProducesResponseType(typeof(PersonnelShiftModelDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<PersonnelShiftModelDto>> Post([FromBody] PersonnelShiftModelDto dto)
    {
        var userId = GetCurrentUser();
        var created = await shiftModelsService.CreateAsync(dto, userId);
        // The route values are named keyPersId and keyVonDatum to match the placeholders of the
        // single-record Get route. Both are taken from the record CreateAsync returned, so the
        // Location header points at that row rather than at the request body's values.
        return CreatedAtAction(nameof(Get), new { keyPersId = created.PersId, keyVonDatum = created.VonDatum }, created);
    }

    [HttpPut("{keyPersId}/{keyVonDatum}")]
    [RequirePermission("personnel", AccessLevel.Write)]
    [ProducesResponseType(typeof(PersonnelShiftModelDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PersonnelShiftModelDto>> Put([FromRoute] string keyPersId, [FromRoute] DateTime keyVonDatum, [FromBody] PersonnelShiftModelDto dto)
    {
        var userId = GetCurrentUser();
        // The route key selects the record and the body carries the new values. The key and the
        // body's own PersId and VonDatum are not compared here.
        var updated = await shiftModelsService.UpdateAsync(keyPersId, keyVonDatum, dto, userId);
        return Ok(updated);
    }

    [HttpDelete("{keyPersId}/{keyVonDatum}")]
    [RequirePermission("personnel", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string keyPersId, [FromRoute] DateTime keyVonDatum)
    {
        // No existence check comes before the delete here, so any 404 for a missing row would come
        // from DeleteAsync or the pipeline.
        await shiftModelsService.DeleteAsync(keyPersId, keyVonDatum);
        return NoContent();
    }
}
