/*
 * Provides create, read, update and delete for priorities keyed by a string id, using the injected
 * repository. Reads need the Full "priorities" permission. Writes also carry the Edit level and
 * pass the current user to the repository. Create answers with CreatedAtAction, so the response
 * carries a link to the new priority, unlike the personnel controllers, which only set status 201.
 */
using Microsoft.AspNetCore.Mvc;
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Priority;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.Priorities;

[Route("api/renriza/Priorities")]
[Tags("Priorities")]
[RequirePermission("priorities", AccessLevel.Full)]
public class PrioritiesController(IPrioritiesRepository prioritiesService) : BaseODataController
{
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<PriorityDto>), 200)]
    public ActionResult<IQueryable<PriorityDto>> Get() => Ok(prioritiesService.Get());

    /// <summary>
    /// The key is a string, so any route segment matches it and is passed through without trimming.
    /// </summary>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(PriorityDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<PriorityDto>> Get([FromRoute] string key)
    {
        if (await prioritiesService.GetByKeyAsync(key) is not { } dto)
            return RENRIZANotFound("Priority", ("PriorityId", key));
        return Ok(dto);
    }

    [HttpPost]
    [RequirePermission("priorities", AccessLevel.Edit)]
    [ProducesResponseType(typeof(PriorityDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<PriorityDto>> Post([FromBody] PriorityDto dto)
    {
        var user = GetCurrentUser();
        var result = await prioritiesService.CreateAsync(dto, user);
        // The link is built from result.PriorityId, the id the repository returned, not from the
        // posted dto. The key route value selects the Get overload that takes a key.
        return CreatedAtAction(nameof(Get), new { key = result.PriorityId }, result);
    }

    [HttpPut("{key}")]
    [RequirePermission("priorities", AccessLevel.Edit)]
    [ProducesResponseType(typeof(PriorityDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<PriorityDto>> Put([FromRoute] string key, [FromBody] PriorityDto dto)
    {
        var user = GetCurrentUser();
        var result = await prioritiesService.UpdateAsync(key, dto, user);
        // The updated object comes from the repository's return value.
        return Ok(result);
    }

    [HttpDelete("{key}")]
    [RequirePermission("priorities", AccessLevel.Edit)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await prioritiesService.DeleteAsync(key);
        return NoContent();
    }
}
