/*
 * Exposes precalculations through two controllers, each holding the Full "precalculations"
 * permission. The first lists precalculations, fetches one by integer key with a not-found
 * response when it is absent, and updates one under the Edit level, passing the current user to
 * the repository. The second only lists precalculation structures from its own repository. Results
 * go through Ok, so they use the application's normal output formatting rather than the explicit
 * PascalCase options of the personnel controllers.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Precalculations;

[Route("api/renriza/Precalculations")]
[Tags("Precalculations")]
[RequirePermission("precalculations", AccessLevel.Full)]
public class PrecalculationsController(IPrecalculationsRepository precalculationsService) : BaseODataController
{
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<PrecalculationDto>), 200)]
    public ActionResult<IQueryable<PrecalculationDto>> Get() => Ok(precalculationsService.Get());

    /// <summary>
    /// The key is bound as an int, but the route template has no :int constraint.
    /// </summary>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(PrecalculationDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<PrecalculationDto>> Get([FromRoute] int key)
    {
        // A null from the repository is turned into the shared not-found response, with the key
        // reported as Id.
        if (await precalculationsService.GetByKeyAsync(key) is not { } dto)
            return RENRIZANotFound("Precalculation", ("Id", key));
        return Ok(dto);
    }

    [HttpPut("{key}")]
    [RequirePermission("precalculations", AccessLevel.Edit)]
    [ProducesResponseType(typeof(PrecalculationDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<PrecalculationDto>> Put([FromRoute] int key, [FromBody] PrecalculationDto dto)
    {
        var user = GetCurrentUser();
        var result = await precalculationsService.UpdateAsync(key, dto, user);
        // The repository's returned object is sent back, not the posted dto.
        return Ok(result);
    }
}

/// <summary>
/// This controller is read-only and shares the Tags and permission of the precalculations
/// controller above.
/// </summary>
[Route("api/renriza/PrecalculationStructures")]
[Tags("Precalculations")]
[RequirePermission("precalculations", AccessLevel.Full)]
public class PrecalculationStructuresController(IPrecalculationStructuresRepository precalculationStructuresService) : BaseODataController
{
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<PrecalculationStructureDto>), 200)]
    public ActionResult<IQueryable<PrecalculationStructureDto>> Get() => Ok(precalculationStructuresService.Get());
}
