/*
 * Serves the interruption-reason store at /api/renriza/InterruptionReasons with a collection read,
 * two value-help reads, a single read by string key, and create, update and delete. The two
 * value-help reads pass the optional resource type, user and work-center id straight to the
 * repository. Every action needs the interruption-reasons read permission, and the three writes
 * also need write permission. The single read and the update carry the OptimisticConcurrency
 * filter for BEAS_STILLSTANDGRUND.
 */
using System.Linq;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.InterruptionReason;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace ValdaVex.Controllers.RENRIZA.InterruptionReasons;

/// <summary>
/// <c>/api/renriza/InterruptionReasons</c>.
/// Read/Write controller over BEAS_STILLSTANDGRUND.
/// </summary>
[Route("api/renriza/InterruptionReasons")]
[Tags("Interruption Reasons")]
[RequirePermission("interruption-reasons", AccessLevel.Read)]
public class InterruptionReasonsController : BaseODataController
{
    private readonly IInterruptionReasonsRepository interruptionReasonsService;

    public InterruptionReasonsController(IInterruptionReasonsRepository interruptionReasonsService)
    {
        this.interruptionReasonsService = interruptionReasonsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<InterruptionReasonDto>), 200)]
    public ActionResult<IQueryable<InterruptionReasonDto>> Get()
    {
        return Ok(interruptionReasonsService.Get());
    }

    /// <summary>
    /// CFL value-help for the interruption-reason input, filtered by the optional
    /// resource type, user and work-center context.
    /// </summary>
    [HttpGet("Cfl")]
    [ProducesResponseType(typeof(IQueryable<InterruptionReasonDto>), 200)]
    public ActionResult<IQueryable<InterruptionReasonDto>> GetForCfl(
        [FromQuery] string? resourceType = null,
        [FromQuery] string? user = null,
        [FromQuery] string? aplatzId = null)
    {
        // Absent query values arrive as null and are passed through unchanged, so how a null
        // narrows or widens the list is decided by the repository.
        return Ok(interruptionReasonsService.GetForCfl(resourceType, user, aplatzId));
    }

    /// <summary>
    /// CFL value-help for a dropdown property, with the same optional context as <see cref="GetForCfl"/>.
    /// </summary>
    [HttpGet("CflDropdown")]
    [ProducesResponseType(typeof(IQueryable<InterruptionReasonDto>), 200)]
    public ActionResult<IQueryable<InterruptionReasonDto>> GetForCflDropdown(
        [FromQuery] string? resourceType = null,
        [FromQuery] string? user = null,
        [FromQuery] string? aplatzId = null)
    {
        // Same three context values as GetForCfl, forwarded in the same order to a separate
        // repository method.
        return Ok(interruptionReasonsService.GetForCflDropdown(resourceType, user, aplatzId));
    }

    /// <summary>
    /// The route key is a plain string, so any segment matches; a missing reason is reported
    /// through RENRIZANotFound with the key as given, not as an empty result.
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_STILLSTANDGRUND")]
    [ProducesResponseType(typeof(InterruptionReasonDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<InterruptionReasonDto>> Get([FromRoute] string key)
    {
        InterruptionReasonDto? dto = await interruptionReasonsService.GetByKeyAsync(key);
        if (dto is null)
        {
            return RENRIZANotFound("INTERRUPTION_REASON", key);
        }

        return Ok(dto);
    }

    [HttpPost]
    [RequirePermission("interruption-reasons", AccessLevel.Write)]
    [ProducesResponseType(typeof(InterruptionReasonDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<InterruptionReasonDto>> Post([FromBody] InterruptionReasonDto dto)
    {
        // The acting user comes from the base controller and is handed to the repository together
        // with the request body.
        string currentUser = GetCurrentUser();
        var created = await interruptionReasonsService.CreateAsync(dto, currentUser);
        // Answers 201 with a Location built from the ReasonId the repository returned rather than
        // from the request body. The anonymous object's key member matches the route parameter of
        // the keyed single-read action.
        return CreatedAtAction(nameof(Get), new { key = created.ReasonId }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("interruption-reasons", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_STILLSTANDGRUND")]
    [ProducesResponseType(typeof(InterruptionReasonDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<InterruptionReasonDto>> Put([FromRoute] string key, [FromBody] InterruptionReasonDto dto)
    {
        string currentUser = GetCurrentUser();
        // The route key names the row to change and the body is passed alongside it; this method
        // does not compare the key with any id inside the body.
        var updated = await interruptionReasonsService.UpdateAsync(key, dto, currentUser);
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("interruption-reasons", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // No result is inspected here, so a 204 follows whenever the repository call completes
        // without throwing.
        await interruptionReasonsService.DeleteAsync(key);
        return NoContent();
    }
}
