/*
 * Provides OData listing plus create, read, update and delete for resource plannings, where each
 * row is addressed by a pair made of a resource code and a start date. Reads need Read permission
 * on resources, and writes also need Execute. Every keyed action cuts the route date down to its
 * day before calling the repository. Create and update pass along a user code taken from the
 * UserCode claim.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.ResourcePlanning;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ResourcePlannings;

[Route("api/renriza/ResourcePlannings")]
[Microsoft.AspNetCore.Http.Tags("Resource Plannings")]
[RequirePermission("resources", AccessLevel.Read)]
public class ResourcePlanningsController : BaseODataController
{
    private readonly IResourcePlanningsRepository resourcePlanningsService;

    public ResourcePlanningsController(IResourcePlanningsRepository resourcePlanningsService)
    {
        this.resourcePlanningsService = resourcePlanningsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ResourcePlanningDto>), 200)]
    public ActionResult<IQueryable<ResourcePlanningDto>> Get()
    {
        return Ok(resourcePlanningsService.Get());
    }

    /// <summary>
    /// The composite key sits in the path as two segments. The date segment is bound to DateTime by
    /// model binding.
    /// </summary>
    [HttpGet("key/{resourceCode}/{dateFrom}")]
    [ProducesResponseType(typeof(ResourcePlanningDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ResourcePlanningDto>> GetByKey([FromRoute] string resourceCode, [FromRoute] DateTime dateFrom)
    {
        // Dropping the time part with .Date means a route value that carries a time still
        // addresses that day's row.
        var entity = await resourcePlanningsService.GetByKeyAsync(resourceCode, dateFrom.Date);
        // The not-found payload gets the date written back as yyyy-MM-dd, so it shows the key
        // exactly as it was looked up.
        if (entity == null)
            return RENRIZANotFound("RESOURCE_PLANNING", resourceCode, dateFrom.ToString("yyyy-MM-dd"));
        return Ok(entity);
    }

    [HttpPost]
    [RequirePermission("resources", AccessLevel.Execute)]
    [ProducesResponseType(typeof(ResourcePlanningDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<ResourcePlanningDto>> Post([FromBody] ResourcePlanningDto dto)
    {
        // If the token carries no UserCode claim, the literal "System" is sent to the repository
        // as the acting user.
        var userCode = User.FindFirst("UserCode")?.Value ?? "System";
        var created = await resourcePlanningsService.CreateAsync(dto, userCode);
        // The Location header points at GetByKey and is built from the created entity's Resource
        // and DateFrom, not from the request body. The date is formatted as yyyy-MM-dd so it fits
        // that route's date segment.
        return CreatedAtAction(nameof(GetByKey), new { resourceCode = created.Resource, dateFrom = created.DateFrom.ToString("yyyy-MM-dd") }, created);
    }

    [HttpPut("key/{resourceCode}/{dateFrom}")]
    [RequirePermission("resources", AccessLevel.Execute)]
    [ProducesResponseType(typeof(ResourcePlanningDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ResourcePlanningDto>> Put([FromRoute] string resourceCode, [FromRoute] DateTime dateFrom, [FromBody] ResourcePlanningDto dto)
    {
        var userCode = User.FindFirst("UserCode")?.Value ?? "System";
        // The route key, cut to its day, chooses the row, while the body and the user code go to
        // UpdateAsync. Whatever that call returns is sent back with status 200.
        var updated = await resourcePlanningsService.UpdateAsync(resourceCode, dateFrom.Date, dto, userCode);
        return Ok(updated);
    }

    [HttpDelete("key/{resourceCode}/{dateFrom}")]
    [RequirePermission("resources", AccessLevel.Execute)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string resourceCode, [FromRoute] DateTime dateFrom)
    {
        // A 204 is returned once DeleteAsync completes, and the repository's outcome is not
        // inspected.
        await resourcePlanningsService.DeleteAsync(resourceCode, dateFrom.Date);
        return NoContent();
    }
}
