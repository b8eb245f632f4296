/*
 * Serves create, read, update and delete for priorities keyed by string, passing each call to the
 * priorities repository. The class-level attribute requires Read access for every action, and the
 * three write actions also carry a FullAccess requirement. The keyed GET and the PUT pass the same
 * argument to the optimistic-concurrency filter, so change both together. The create and update
 * actions pass the current user from the base class to the repository.
 */
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Priority;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Priorities;

[Route("api/renriza/Priorities")]
[Tags("Priorities")]
[RequirePermission("priorities", AccessLevel.Read)]
public class PrioritiesController : BaseODataController
{
    private readonly IPrioritiesRepository prioritiesService;

    public PrioritiesController(IPrioritiesRepository prioritiesService)
    {
        this.prioritiesService = prioritiesService;
    }

    /// <summary>
    /// Gets all priorities
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<PriorityDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<PriorityDto>> Get()
    {
        return Ok(prioritiesService.Get());
    }

    /// <summary>
    /// Gets a priority by key
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_FTPRIOR")]
    [ProducesResponseType(typeof(PriorityDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PriorityDto>> Get([FromRoute] string key)
    {
        var result = await prioritiesService.GetByKeyAsync(key);

        if (result == null)
        {
            // Only this GET checks for null, while PUT and DELETE leave a missing key to the
            // repository.
            return RENRIZANotFound("PRIORITY", key);
        }

        return Ok(result);
    }

    /// <summary>
    /// Creates a new priority
    /// </summary>
    [HttpPost]
    [RequirePermission("priorities", AccessLevel.FullAccess)]
    [ProducesResponseType(typeof(PriorityDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<PriorityDto>> Post([FromBody] PriorityDto dto)
    {
        var user = GetCurrentUser();
        var result = await prioritiesService.CreateAsync(dto, user);
        // The Location header points at the keyed GET, built from the PriorityId the repository
        // returned rather than from the posted dto.
        return CreatedAtAction(nameof(Get), new { key = result.PriorityId }, result);
    }

    /// <summary>
    /// Updates an existing priority
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("priorities", AccessLevel.FullAccess)]
    [OptimisticConcurrency("BEAS_FTPRIOR")]
    [ProducesResponseType(typeof(PriorityDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PriorityDto>> Put(
        [FromRoute] string key,
        [FromBody] PriorityDto dto)
    {
        var user = GetCurrentUser();
        // No null check follows, so the declared 404 and 400 outcomes must come from the
        // repository call or the request pipeline rather than from this method.
        var result = await prioritiesService.UpdateAsync(key, dto, user);
        return Ok(result);
    }

    /// <summary>
    /// Deletes a priority
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("priorities", AccessLevel.FullAccess)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // Once the repository call completes without throwing, the action answers 204 with no
        // body.
        await prioritiesService.DeleteAsync(key);
        return NoContent();
    }
}
