using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.PersonnelGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.PersonnelGroups;

/// <summary>
/// CRUD endpoints for Personnel Groups (BEAS_PERSGRP table)
/// </summary>
[Route("api/renriza/PersonnelGroups")]
[Tags("Personnel Groups")]
[RequirePermission("personnel-groups", AccessLevel.Read)]
public class PersonnelGroupsController : BaseODataController
{
    private readonly IPersonnelGroupsRepository personnelGroupsService;

    public PersonnelGroupsController(IPersonnelGroupsRepository personnelGroupsService)
    {
        this.personnelGroupsService = personnelGroupsService;
    }

    /// <summary>
    /// Gets all personnel groups
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<PersonnelGroupDto>), 200)]
    public ActionResult<IQueryable<PersonnelGroupDto>> Get()
    {
        // The query is returned as is, so OData options applied by the base controller can filter
        // or page it before it runs.
        return Ok(personnelGroupsService.Get());
    }

    /// <summary>
    /// Gets a specific personnel group by personnel group code
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_PERSGRP")]
    [ProducesResponseType(typeof(PersonnelGroupDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<PersonnelGroupDto>> Get([FromRoute] string key)
    {
        var personnelGroup = await personnelGroupsService.GetByKeyAsync(key);

        if (personnelGroup == null)
        {
            // A miss becomes the shared RENRIZA not-found response with the group code, rather than a
            // plain 404.
            return RENRIZANotFound("PERSONNEL_GROUP", key);
        }

        return Ok(personnelGroup);
    }

    /// <summary>
    /// Creates a new personnel group
    /// </summary>
    [HttpPost]
    [RequirePermission("personnel-groups", AccessLevel.Write)]
    [ProducesResponseType(typeof(PersonnelGroupDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<PersonnelGroupDto>> Post([FromBody] PersonnelGroupDto dto)
    {
        var username = GetCurrentUser();
        var created = await personnelGroupsService.CreateAsync(dto, username);
        // The Location header is built from the code in the created row, so it stays correct even
        // if the repository changed the key sent by the client.
        return CreatedAtAction(nameof(Get), new { key = created.PersonnelGroup }, created);
    }

    /// <summary>
    /// Updates an existing personnel group
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("personnel-groups", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_PERSGRP")]
    [ProducesResponseType(typeof(PersonnelGroupDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<PersonnelGroupDto>> Put([FromRoute] string key, [FromBody] PersonnelGroupDto dto)
    {
        var username = GetCurrentUser();
        // The route key names the group to change, and the body supplies the new values.
        var updated = await personnelGroupsService.UpdateAsync(key, dto, username);
        return Ok(updated);
    }

    /// <summary>
    /// Deletes a personnel group by personnel group code
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("personnel-groups", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await personnelGroupsService.DeleteAsync(key);
        return NoContent();
    }
}
