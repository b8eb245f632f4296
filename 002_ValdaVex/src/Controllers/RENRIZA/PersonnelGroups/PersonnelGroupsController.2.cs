/*
 * Provides create, read, update and delete endpoints for personnel groups under
 * api/renriza/PersonnelGroups, each delegating to an injected personnel groups repository. Groups
 * are keyed by a string that the DTO exposes as PersonnelGroup, the same name used as the key
 * label in not-found responses. Reads need the personnel-groups permission at Read level and
 * writes add ReadWrite on it. Create and update hand the request DTO and the user from
 * GetCurrentUser to the repository.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.PersonnelGroups;

/// <summary>
/// Controller for Personnel Group management
/// </summary>
[Route("api/renriza/PersonnelGroups")]
[Tags("Personnel Groups")]
[RequirePermission("personnel-groups", AccessLevel.Read)]
public class PersonnelGroupsController : BaseODataController
{
    /// <summary>
    /// Set once in the constructor and read by every action; the controller keeps no other state.
    /// </summary>
    private readonly IPersonnelGroupsRepository personnelGroupsService;

    public PersonnelGroupsController(
        IPersonnelGroupsRepository personnelGroupsService)
    {
        this.personnelGroupsService = personnelGroupsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<BeasBusiness.Models.PersonnelGroup.PersonnelGroupDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<BeasBusiness.Models.PersonnelGroup.PersonnelGroupDto>> Get()
    {
        return Ok(personnelGroupsService.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(BeasBusiness.Models.PersonnelGroup.PersonnelGroupDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasBusiness.Models.PersonnelGroup.PersonnelGroupDto>> Get([FromRoute] string key)
    {
        var group = await personnelGroupsService.GetByKeyAsync(key);

        // A null group becomes a not-found whose key field is labelled PersonnelGroup and carries
        // the route value.
        if (group == null)
            return RENRIZANotFound("Personnel Group", ("PersonnelGroup", key));

        return Ok(group);
    }

    [HttpPost]
    [RequirePermission("personnel-groups", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(BeasBusiness.Models.PersonnelGroup.PersonnelGroupDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<BeasBusiness.Models.PersonnelGroup.PersonnelGroupDto>> Post([FromBody] BeasBusiness.Models.PersonnelGroup.PersonnelGroupDto dto)
    {
        var user = GetCurrentUser();
        var created = await personnelGroupsService.CreateAsync(dto, user);
        // The Location link is built from the created group's PersonnelGroup value, so a GET on
        // that link reaches the keyed Get overload.
        return CreatedAtAction(nameof(Get), new { key = created.PersonnelGroup }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("personnel-groups", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(BeasBusiness.Models.PersonnelGroup.PersonnelGroupDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasBusiness.Models.PersonnelGroup.PersonnelGroupDto>> Put([FromRoute] string key, [FromBody] BeasBusiness.Models.PersonnelGroup.PersonnelGroupDto dto)
    {
        var user = GetCurrentUser();
        var updated = await personnelGroupsService.UpdateAsync(key, dto, user);
        // Sent back with 200 as returned by UpdateAsync; no null check is made here.
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("personnel-groups", AccessLevel.ReadWrite)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // As with period rules, 409 is declared alongside 404 for deletes, but this method itself
        // only ever returns 204 after DeleteAsync completes.
        await personnelGroupsService.DeleteAsync(key);
        return NoContent();
    }
}
