/*
 * Provides create, read, update and delete for personnel records keyed by a string id, with each
 * action handing straight off to the personnel repository. The class is marked with Read access on
 * "personnel", and the write actions are also marked with Write. Only the single-record Get builds
 * its own 404. Any other status listed on the write actions would come from outside these methods.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel;

[Route("api/renriza/Personnel")]
[Tags("Personnel")]
[RequirePermission("personnel", AccessLevel.Read)]
public class PersonnelController : BaseODataController
{
    private readonly IPersonnelRepository personnelService;

    public PersonnelController(IPersonnelRepository personnelService)
    {
        this.personnelService = personnelService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<PersonnelDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<PersonnelDto>> Get()
    {
        // The IQueryable is not materialized here, so it is enumerated when the response is
        // written.
        return Ok(personnelService.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(PersonnelDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PersonnelDto>> Get([FromRoute] string key)
    {
        // Trimming lets " P1 " find the record stored as "P1". The not-found error below still
        // echoes the key exactly as sent.
        var entity = await personnelService.GetByKeyAsync(key.Trim());
        if (entity is null)
        {
            return RENRIZANotFound("Personnel", ("PersId", key));
        }
        return Ok(entity);
    }

    [HttpPost]
    [RequirePermission("personnel", AccessLevel.Write)]
    [ProducesResponseType(typeof(PersonnelDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<PersonnelDto>> Post([FromBody] PersonnelDto dto)
    {
        var userId = GetCurrentUser();
        var created = await personnelService.CreateAsync(dto, userId);
        // The Location header uses the PersId of the record CreateAsync returned, not the request
        // body. For PersId "P1" it points at api/renriza/Personnel/P1. Supplying a key value
        // matches the Get overload whose route has a {key} segment.
        return CreatedAtAction(nameof(Get), new { key = created.PersId }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("personnel", AccessLevel.Write)]
    [ProducesResponseType(typeof(PersonnelDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<PersonnelDto>> Put([FromRoute] string key, [FromBody] PersonnelDto dto)
    {
        var userId = GetCurrentUser();
        // Unlike Get, the key reaches UpdateAsync and DeleteAsync untrimmed.
        var updated = await personnelService.UpdateAsync(key, dto, userId);
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("personnel", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await personnelService.DeleteAsync(key);
        return NoContent();
    }
}
