/*
 * Exposes interruption records over HTTP, handing every read and write to the injected
 * interruptions repository. Each record is addressed by a two-part key: an AplatzId string plus an
 * integer IntNr, carried as two route segments. The class-level permission gives read-only access
 * to every action. The create, update and delete actions also demand read-write access, and the
 * create and update actions pass the current user name on to the repository.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Interruption;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.Interruptions;

[Route("api/renriza/Interruptions")]
[Tags("Interruptions")]
[RequirePermission("interruptions", AccessLevel.ReadOnly)]
public class InterruptionsController : BaseODataController
{
    private readonly IInterruptionsRepository interruptionsService;

    public InterruptionsController(IInterruptionsRepository interruptionsService)
    {
        this.interruptionsService = interruptionsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<InterruptionDto>), 200)]
    public ActionResult<IQueryable<InterruptionDto>> Get()
    {
        // Returns the repository's query without materializing it, so this method itself reads no
        // rows.
        return Ok(this.interruptionsService.Get());
    }

    /// <summary>
    /// The int constraint on the second segment means a request such as .../A1/x never reaches this
    /// action.
    /// </summary>
    [HttpGet("{keyAplatzId}/{keyIntNr:int}")]
    [ProducesResponseType(typeof(InterruptionDto), 200)]
    [ProducesResponseType(404)]
    public ActionResult<InterruptionDto> Get([FromRoute] string keyAplatzId, [FromRoute] int keyIntNr)
    {
        // AsNoTracking is used because the entity is only read and returned. Both key parts must
        // match, so a request for A1/7 when only A1/8 exists yields null from FirstOrDefault.
        var result = this.interruptionsService.Get()
            .AsNoTracking()
            .Where(x => x.AplatzId == keyAplatzId && x.IntNr == keyIntNr)
            .FirstOrDefault();
        if (result == null)
        {
            // The integer key is converted to text so both key parts go into the not-found
            // response the same way.
            return RENRIZANotFound("INTERRUPTION", keyAplatzId, keyIntNr.ToString());
        }

        return Ok(result);
    }

    [HttpPost]
    [RequirePermission("interruptions", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(InterruptionDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<InterruptionDto>> Post([FromBody] InterruptionDto dto)
    {
        var username = this.GetCurrentUser();

        var result = await this.interruptionsService.CreateAsync(dto, username);

        // The action name "Get" with both route values selects the keyed Get overload, so the
        // Location header points at the new record's AplatzId/IntNr URL.
        return CreatedAtAction("Get", new { keyAplatzId = result.AplatzId, keyIntNr = result.IntNr }, result);
    }

    [HttpPut("{keyAplatzId}/{keyIntNr:int}")]
    [RequirePermission("interruptions", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(InterruptionDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<InterruptionDto>> Put([FromRoute] string keyAplatzId, [FromRoute] int keyIntNr, [FromBody] InterruptionDto dto)
    {
        var username = this.GetCurrentUser();

        // Keys come from the route and are passed separately from the body; this action does not
        // compare them with any key fields inside the dto.
        var result = await this.interruptionsService.UpdateAsync(keyAplatzId, keyIntNr, dto, username);

        return Ok(result);
    }

    [HttpDelete("{keyAplatzId}/{keyIntNr:int}")]
    [RequirePermission("interruptions", AccessLevel.ReadWrite)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string keyAplatzId, [FromRoute] int keyIntNr)
    {
        await this.interruptionsService.DeleteAsync(keyAplatzId, keyIntNr);

        return NoContent();
    }
}
