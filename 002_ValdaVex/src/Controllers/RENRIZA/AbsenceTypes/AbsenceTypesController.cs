/*
 * Exposes absence types over HTTP as thin pass-throughs to an injected repository: each action
 * forwards its route key or body to one repository call and wraps the result in a status response.
 * The class attribute requires the absence-types scope for every action, and the three mutating
 * actions add a Write-level requirement on top. The keyed GET and the PUT carry the same
 * concurrency tag, so they are handled as a pair, while POST and DELETE carry none.
 */
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.Permission;
using Permission = BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Infrastructure.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.RENRIZA.AbsenceTypes;


/// <summary>
/// Controller for AbsenceTypes management operations.
/// </summary>
[Tags("Absence Types")]
[RequirePermission(Permission.Scope.AbsenceTypes)]
[Route("api/renriza/AbsenceTypes")]
public class AbsenceTypesController : BaseODataController
{
    private readonly IAbsenceTypesRepository absenceTypesService;
    public AbsenceTypesController(IAbsenceTypesRepository absenceTypesService)
    {
        this.absenceTypesService = absenceTypesService;
    }

    /// <summary>
    /// Get all Absence Types as queryable.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<AbsenceTypeDto>), 200)]
    public ActionResult<IQueryable<AbsenceTypeDto>> Get()
    {
        // The query is handed to Ok without being enumerated in this action.
        return Ok(absenceTypesService.Get());
    }

    /// <summary>
    /// Get Absence Type by key.
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_ABWGRUND")]
    [ProducesResponseType(typeof(AbsenceTypeDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<AbsenceTypeDto?>> Get([FromRoute] string key)
    {
        var absenceType = await absenceTypesService.GetByKeyAsync(key);
        if (absenceType == null)
        {
            // A missing record becomes the shared not-found response labelled ABSENCE_TYPE,
            // carrying the key as it was requested.
            return RENRIZANotFound("ABSENCE_TYPE", key);
        }
        return Ok(absenceType);
    }

    /// <summary>
    /// Create an Absence Type.
    /// </summary>
    [HttpPost]
    [RequirePermission(Permission.Scope.AbsenceTypes, Permission.AccessLevel.Write)]
    [ProducesResponseType(typeof(AbsenceTypeDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<AbsenceTypeDto>> Post([FromBody] AbsenceTypeDto dto)
    {
        var currentUser = GetCurrentUser();
        var created = await absenceTypesService.CreateAsync(dto, currentUser);
        // The Location target uses the identifier the repository returned, not anything from the
        // request body, and the key route value selects the keyed Get overload rather than the
        // list one.
        return CreatedAtAction(nameof(Get), new { key = created.AbsenceReasonId }, created);
    }

    /// <summary>
    /// Update an Absence Type.
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission(Permission.Scope.AbsenceTypes, Permission.AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_ABWGRUND")]
    [ProducesResponseType(typeof(AbsenceTypeDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<AbsenceTypeDto>> Put([FromRoute] string key, [FromBody] AbsenceTypeDto dto)
    {
        var currentUser = GetCurrentUser();
        // The controller checks nothing here; whatever the repository returns or throws for the
        // key passes straight through.
        var updated = await absenceTypesService.UpdateAsync(key, dto, currentUser);
        return Ok(updated);
    }

    /// <summary>
    /// Delete an Absence Type.
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission(Permission.Scope.AbsenceTypes, Permission.AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await absenceTypesService.DeleteAsync(key);
        // The empty 204 is only sent once DeleteAsync completes without throwing; any exception
        // propagates out of the action.
        return NoContent();
    }


}
