/*
 * Exposes create, read, update and delete HTTP endpoints for resource types, and each action hands
 * its work straight to an IResourceTypesRepository. Reads need only the class-level read
 * permission, while POST, PUT and DELETE each add a write requirement. The write actions pass the
 * caller's UserCode claim to the repository, or "System" when that claim is absent.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Routing;
using System.Linq;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Resource.ResourceType;

namespace ValdaVex.Controllers.RENRIZA.ResourceTypes;

[Route("api/renriza/ResourceTypes")]
[Tags("Resource Types")]
[RequirePermission("resource-types", AccessLevel.Read)]
public class ResourceTypesController : BaseODataController
{
    private readonly IResourceTypesRepository resourceTypesService;

    public ResourceTypesController(
        IResourceTypesRepository resourceTypesService)
    {
        this.resourceTypesService = resourceTypesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ResourceTypeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ResourceTypeDto>> Get()
    {
        // The repository's IQueryable is returned without being enumerated, so no rows are read in
        // this method; the query runs when the response is written.
        return Ok(resourceTypesService.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(ResourceTypeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ResourceTypeDto>> Get([FromRoute] string key)
    {
        var result = await resourceTypesService.GetByKeyAsync(key);
        // A null result from the repository is the only not-found case here; the helper gets the
        // entity label and the key, named Code, for its message.
        if (result is null)
            return RENRIZANotFound("Resource Type", ("Code", key));
        return Ok(result);
    }

    [HttpPost]
    [RequirePermission("resource-types", AccessLevel.Write)]
    [ProducesResponseType(typeof(ResourceTypeDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<ResourceTypeDto>> Post([FromBody] ResourceTypeDto dto)
    {
        // Falls back to "System" when the authenticated principal carries no UserCode claim.
        var userCode = User.FindFirst("UserCode")?.Value ?? "System";
        var created = await resourceTypesService.CreateAsync(dto, userCode);
        // nameof(Get) covers both Get overloads, and the route value key selects the {key} one, so
        // the Location header points at the single-item GET for the code the repository returned.
        return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("resource-types", AccessLevel.Write)]
    [ProducesResponseType(typeof(ResourceTypeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ResourceTypeDto>> Put([FromRoute] string key, [FromBody] ResourceTypeDto dto)
    {
        var userCode = User.FindFirst("UserCode")?.Value ?? "System";
        var updated = await resourceTypesService.UpdateAsync(key, dto, userCode);
        // The repository result is returned unchanged with 200, and this action does no null check
        // of its own.
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("resource-types", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await resourceTypesService.DeleteAsync(key);
        // 204 is sent only after DeleteAsync completes; if it throws, the exception propagates
        // instead of a response being written here.
        return NoContent();
    }
}
