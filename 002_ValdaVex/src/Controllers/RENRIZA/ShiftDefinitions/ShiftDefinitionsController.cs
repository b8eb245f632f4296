/*
 * Serves shift definitions as a read/write HTTP resource. Each request goes straight to the
 * injected repository, and only the outcome is turned into a response. The class-level permission
 * attribute demands Read on "shift-definitions" for every action, and the POST, PUT and DELETE
 * actions also demand Write. A lookup that returns null becomes a not-found response. Creation
 * answers 201 with a location built from the stored record's SchichtId.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.ShiftDefinitions;

/// <summary>
/// ShiftDefinitionsController - RENRIZA API controller.
/// Route: /api/renriza/ShiftDefinitions
/// </summary>
[Route("api/renriza/ShiftDefinitions")]
[Tags("Shift Definitions")]
[RequirePermission("shift-definitions", AccessLevel.Read)]
public class ShiftDefinitionsController : BaseODataController
{
    private readonly IShiftDefinitionsRepository _shiftDefinitionsService;

    public ShiftDefinitionsController(IShiftDefinitionsRepository shiftDefinitionsService)
    {
        _shiftDefinitionsService = shiftDefinitionsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ShiftDefinitionDto>), 200)]
    public ActionResult<IQueryable<ShiftDefinitionDto>> Get()
    {
        // The queryable is handed to Ok without being enumerated in this method.
        return Ok(_shiftDefinitionsService.Get());
    }

    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_RGLARBZEIT_HEADER")]
    [ProducesResponseType(typeof(ShiftDefinitionDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ShiftDefinitionDto>> Get([FromRoute] string key)
    {
        var dto = await _shiftDefinitionsService.GetByKeyAsync(key);
        // Null from the repository is the only not-found path here, reported under the "SHIFT" tag
        // with the requested key.
        if (dto == null) return RENRIZANotFound("SHIFT", key);
        return Ok(dto);
    }

    [HttpPost]
    [RequirePermission("shift-definitions", AccessLevel.Write)]
    [ProducesResponseType(typeof(ShiftDefinitionDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<ShiftDefinitionDto>> Post([FromBody] ShiftDefinitionDto dto)
    {
        var username = GetCurrentUser();
        var created = await _shiftDefinitionsService.CreateAsync(dto, username);
        // The route values select the Get(string key) overload, so a record stored with SchichtId
        // "N1" yields the location api/renriza/ShiftDefinitions/N1. The id comes from the returned
        // record, not from the request body.
        return CreatedAtAction("Get", new { key = created.SchichtId }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("shift-definitions", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_RGLARBZEIT_HEADER")]
    [ProducesResponseType(typeof(ShiftDefinitionDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ShiftDefinitionDto>> Put([FromRoute] string key, [FromBody] ShiftDefinitionDto dto)
    {
        var username = GetCurrentUser();
        // The route key and the body are passed separately, and nothing here checks that they
        // agree.
        var updated = await _shiftDefinitionsService.UpdateAsync(key, dto, username);
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("shift-definitions", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // 204 follows as soon as the repository call completes without throwing; this method has
        // no not-found branch of its own.
        await _shiftDefinitionsService.DeleteAsync(key);
        return NoContent();
    }
}
